/*
 * A modal dialog that lists a PlotCollection and shows the selected plot in a property grid.
 * EditPlots binds the collection, selects its first plot and blocks in ShowDialog. A change of
 * selection refreshes the grid and turns the Remove button on or off. Removing a plot changes the
 * caller's collection at once, because the dialog keeps the same instance. The Close button's
 * result is Cancel, so that is what EditPlots returns when the dialog is closed with it.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Trending;

namespace Obtanix.ToolKit.Tool.Trending
{
    /// <summary>
    /// Form for editing plots.
    /// </summary>
    internal class PlotCollectionEditorForm : Form
    {
        #region Class data

        Separator _separator1;
        private Button _sbClose;
        private Button _removeButton;
        private Label _label3;
        private PlotListBox _plotListBox;

        private PropertyGrid _plotPropertyGrid;
        private System.ComponentModel.Container _components;

        /// <summary>
        /// This is the collection passed to EditPlots, not a copy, so edits made in the grid and
        /// removals act on it directly.
        /// </summary>
        private PlotCollection _plots;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotCollectionEditorForm"/> class.
        /// </summary>
        public PlotCollectionEditorForm()
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            Icon = Obtanix.ToolKit.Properties.Resources.PropertiesIcon;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // On a second dispose the component container is not touched again, and the base class
            // still runs.
            if (!IsDisposed)
            {
                if (disposing && (_components != null))
                {
                    _components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            _sbClose = new System.Windows.Forms.Button();
            _removeButton = new System.Windows.Forms.Button();
            _label3 = new System.Windows.Forms.Label();
            _plotPropertyGrid = new System.Windows.Forms.PropertyGrid();
            _plotListBox = new PlotListBox();
            _separator1 = new Separator();
            this.SuspendLayout();
            // 
            // _sbClose
            // 
            _sbClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            _sbClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            _sbClose.Location = new System.Drawing.Point(300, 263);
            _sbClose.Name = "sbClose";
            _sbClose.Size = new System.Drawing.Size(75, 23);
            _sbClose.TabIndex = 2;
            _sbClose.Text = "Close";
            _sbClose.UseVisualStyleBackColor = true;
            // 
            // _removeButton
            // 
            _removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            _removeButton.Enabled = false;
            _removeButton.Location = new System.Drawing.Point(52, 217);
            _removeButton.Name = "_removeButton";
            _removeButton.Size = new System.Drawing.Size(80, 23);
            _removeButton.TabIndex = 52;
            _removeButton.Text = "Remove Plot";
            _removeButton.Click += new System.EventHandler(_removeButton_Click);
            // 
            // _label3
            // 
            _label3.Location = new System.Drawing.Point(12, 9);
            _label3.Name = "label3";
            _label3.Size = new System.Drawing.Size(88, 16);
            _label3.TabIndex = 53;
            _label3.Text = "Plots";
            // 
            // _plotPropertyGrid
            // 
            _plotPropertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            _plotPropertyGrid.HelpVisible = false;
            _plotPropertyGrid.Location = new System.Drawing.Point(185, 25);
            _plotPropertyGrid.Name = "_plotPropertyGrid";
            _plotPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            _plotPropertyGrid.Size = new System.Drawing.Size(189, 215);
            _plotPropertyGrid.TabIndex = 54;
            _plotPropertyGrid.ToolbarVisible = false;
            // 
            // _plotListBox
            // 
            _plotListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            _plotListBox.BackColor = System.Drawing.SystemColors.Window;
            _plotListBox.Location = new System.Drawing.Point(12, 25);
            _plotListBox.Name = "_plotListBox";
            _plotListBox.SelectedItem = null;
            _plotListBox.Size = new System.Drawing.Size(152, 186);
            _plotListBox.TabIndex = 51;
            _plotListBox.SelectedIndexChanged += new System.EventHandler(_plotListBox_SelectedIndexChanged);
            // 
            // _separator1
            // 
            _separator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            _separator1.LineColor = System.Drawing.SystemColors.ControlDark;
            _separator1.Location = new System.Drawing.Point(8, 251);
            _separator1.Name = "separator1";
            _separator1.Size = new System.Drawing.Size(368, 14);
            _separator1.TabIndex = 1;
            _separator1.TabStop = false;
            // 
            // PlotCollectionEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(386, 298);
            this.Controls.Add(_plotPropertyGrid);
            this.Controls.Add(_removeButton);
            this.Controls.Add(_label3);
            this.Controls.Add(_plotListBox);
            this.Controls.Add(_sbClose);
            this.Controls.Add(_separator1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(394, 274);
            this.Name = "PlotCollectionEditorForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Plot Properties";
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Edits the specified value.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="provider">The provider.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public DialogResult EditPlots(ITypeDescriptorContext context, IServiceProvider provider, PlotCollection value)
        {
            _plots = value;
            _plotListBox.Items = _plots;
            // With an empty collection nothing is selected, the grid stays blank and Remove keeps
            // the disabled state it was given at design time.
            if (_plots.Count > 0)
            {
                _plotListBox.SelectedItem = _plots[0];
            }
            return ShowDialog();
        }

        private void _plotListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            _plotPropertyGrid.SelectedObject = _plotListBox.SelectedItem;
            // Remove is enabled only while a plot is selected, which matches the guard in the
            // click handler.
            _removeButton.Enabled = (null != _plotListBox.SelectedItem);
        }

        private void _removeButton_Click(object sender, EventArgs e)
        {
            if (null == _plotListBox.SelectedItem) { return; }
            // PlotCollection.RemoveItem unhooks the plot's PlotChanged handler and raises an
            // ItemDeleted notice for the collection's listeners.
            _plots.Remove(_plotListBox.SelectedItem);
        }

        /// <summary>
        /// Gets or sets the site.
        /// </summary>
        /// <value>The site.</value>
        public override ISite Site
        {
            get { return base.Site; }
            set
            {
                base.Site = value;
                // The grid gets the same site as the form, so both look up design-time services
                // through one site.
                _plotPropertyGrid.Site = Site;
            }
        }
    }
}
