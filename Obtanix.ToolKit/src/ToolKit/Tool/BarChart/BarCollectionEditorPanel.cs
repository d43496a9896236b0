using System.ComponentModel;
using System.Drawing;
using System;
using System.Windows.Forms;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// List of bars on the left, with Remove and Move buttons, and a property grid on the right for
    /// the selected bar. All edits go directly into the assigned collection.
    /// </summary>
    public class BarCollectionEditorPanel : UserControl
    {
        /// <summary>
        /// The bar collection
        /// </summary>
        private BarCollection _bars;

        /// <summary>
        /// Button to remove the selected bar
        /// </summary>
        private Button _removeButton;

        /// <summary>
        /// Label
        /// </summary>
        private Label _label3;

        /// <summary>
        /// Bar list box.
        /// </summary>
        private BarListBox _barListBox;

        /// <summary>
        /// Property grid to show properties of the selected bar.
        /// </summary>
        private PropertyGrid _barProperty;

        /// <summary>
        /// Button to move bar for the current bar up in the listbox.
        /// </summary>
        private Button _moveUpButton;

        /// <summary>
        /// Button to move the bar for the current bar down in the listbox.
        /// </summary>
        private Button _moveDownButton;


        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container _components;


        public BarCollectionEditorPanel()
        {
            InitializeComponent();
        }

        public BarCollectionEditorPanel(BarCollection bars)
            : this()
        {
            // Without a collection the list box keeps its own empty default collection.
            Bars = bars;
        }

        /// <summary>
        /// Dispose of the component.
        /// </summary>
        /// <remarks>
        /// This will dispose of all children components, which should be all of the components
        /// used by the component.  This method is called from the destructor and should be called 
        /// by any classes which inherit to clean up resources.
        /// </remarks>
        /// <param name="disposing">
        /// If false, no disposal code will happen.  If true, all of the components will be disposed 
        /// and any other code needed to destroy the component will run.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            //Check to see if Dispose has already been called.
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    if (_components != null)
                    {
                        _components.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            _removeButton = new System.Windows.Forms.Button();
            _label3 = new System.Windows.Forms.Label();
            _barProperty = new System.Windows.Forms.PropertyGrid();
            _moveUpButton = new System.Windows.Forms.Button();
            _moveDownButton = new System.Windows.Forms.Button();
            _barListBox = new Obtanix.ToolKit.Tool.BarChart.BarListBox();
            SuspendLayout();
            // 
            // _removeButton
            // 
            _removeButton.Enabled = false;
            _removeButton.Location = new System.Drawing.Point(40, 252);
            _removeButton.Name = "_removeButton";
            _removeButton.Size = new System.Drawing.Size(80, 23);
            _removeButton.TabIndex = 7;
            _removeButton.Text = "Remove Bar";
            _removeButton.Click += new System.EventHandler(_removeButton_Click);
            // 
            // _label3
            // 
            _label3.Location = new System.Drawing.Point(0, 0);
            _label3.Name = "label3";
            _label3.Size = new System.Drawing.Size(88, 16);
            _label3.TabIndex = 50;
            _label3.Text = "Bars";
            // 
            // _barProperty
            // 
            _barProperty.Location = new System.Drawing.Point(203, 16);
            _barProperty.Name = "_barProperty";
            _barProperty.Size = new System.Drawing.Size(409, 225);
            _barProperty.TabIndex = 51;
            _barProperty.ToolbarVisible = false;
            // 
            // _moveUpButton
            // 
            _moveUpButton.Enabled = false;
            _moveUpButton.Image = Resources.ArrowUp;
            _moveUpButton.Location = new System.Drawing.Point(158, 44);
            _moveUpButton.Name = "_moveUpButton";
            _moveUpButton.Size = new System.Drawing.Size(39, 30);
            _moveUpButton.TabIndex = 52;
            _moveUpButton.UseVisualStyleBackColor = true;
            _moveUpButton.Click += new System.EventHandler(_moveUpButton_Click);
            // 
            // _moveDownButton
            // 
            _moveDownButton.Enabled = false;
            _moveDownButton.Image = Resources.ArrowDown;
            _moveDownButton.Location = new System.Drawing.Point(158, 142);
            _moveDownButton.Name = "_moveDownButton";
            _moveDownButton.Size = new System.Drawing.Size(39, 30);
            _moveDownButton.TabIndex = 53;
            _moveDownButton.UseVisualStyleBackColor = true;
            _moveDownButton.Click += new System.EventHandler(_moveDownButton_Click);
            // 
            // _barListBox
            // 
            _barListBox.BackColor = System.Drawing.SystemColors.Window;
            _barListBox.Location = new System.Drawing.Point(0, 16);
            _barListBox.Name = "_barListBox";
            _barListBox.SelectedItem = null;
            _barListBox.Size = new System.Drawing.Size(152, 225);
            _barListBox.TabIndex = 0;
            _barListBox.SelectedIndexChanged += new System.EventHandler(_barListBox_SelectedIndexChanged);
            _barListBox.SelectedValueChanged += new System.EventHandler(_barListBox_SelectedValueChanged);
            // 
            // BarCollectionEditorPanel
            // 
            Controls.Add(_moveDownButton);
            Controls.Add(_moveUpButton);
            Controls.Add(_barProperty);
            Controls.Add(_removeButton);
            Controls.Add(_label3);
            Controls.Add(_barListBox);
            Name = "BarCollectionEditorPanel";
            Size = new System.Drawing.Size(633, 287);
            ResumeLayout(false);
        }

        #endregion

        public BarCollection Bars
        {
            set
            {
                // Set only. The list box shares this same instance, so removals and moves made
                // here change the caller's collection.
                _bars = value;
                _barListBox.Items = _bars;
            }
        }

        /// <summary>
        /// Bar list box selected bar changed.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">EventArgs that contains the event data</param>
        private void _barListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The move buttons are enabled even for the first or last bar. The list box move
            // methods check the bounds themselves.
            Bar selectedItem = _barListBox.SelectedItem;

            if (selectedItem == null)
            {
                _removeButton.Enabled = false;
                _moveUpButton.Enabled = false;
                _moveDownButton.Enabled = false;
            }
            else
            {
                _removeButton.Enabled = true;
                _moveUpButton.Enabled = true;
                _moveDownButton.Enabled = true;
            }
        }

        /// <summary>
        /// Remove Bar button click.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">EventArgs that contains the event data</param>
        private void _removeButton_Click(object sender, EventArgs e)
        {
            if (_barListBox.SelectedItem == null)
            {
                return;
            }

            // Removal goes through the collection, not the list box. The list box then updates
            // itself and picks a new selection from the ItemDeleted event.
            _bars.Remove(_barListBox.SelectedItem);
        }

        /// <summary>
        /// Bar list box selected bar changed.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">EventArgs that contains the event data</param>
        private void _barListBox_SelectedValueChanged(object sender, EventArgs e)
        {
            // A null selection clears the grid.
            _barProperty.SelectedObject = _barListBox.SelectedItem;
        }

        /// <summary>
        /// Click move bar up button.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">EventArgs that contains the event data</param>
        private void _moveUpButton_Click(object sender, EventArgs e)
        {
            _barListBox.MoveSelectedItemUp();
        }

        /// <summary>
        /// Click move bar down button.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">EventArgs that contains the event data</param>
        private void _moveDownButton_Click(object sender, EventArgs e)
        {
            _barListBox.MoveSelectedItemDown();
        }

        public override ISite Site
        {
            get
            {
                return base.Site;
            }
            set
            {
                base.Site = value;

                // Gives the property grid the site's services, such as type editors for bar
                // properties.
                _barProperty.Site = this.Site;
            }
        }
    }
}
