using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// Modal dialog that edits a BarCollection in place through the embedded panel. Changes reach
    /// the collection as they are made, whatever result the dialog returns.
    /// </summary>
    public class BarCollectionEditorForm : Form
    {

        private BarCollectionEditorPanel _barCollectionEditorPanel;
        private Separator _separator1;
        private Button _sbClose;
        private System.ComponentModel.Container _components;

        public BarCollectionEditorForm()
        {
            InitializeComponent();

            this.Icon = Resources.PropertiesIcon;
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

            // Runs whether or not this instance was already disposed, so the base class handles
            // repeat calls itself.
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            _barCollectionEditorPanel = new BarCollectionEditorPanel();
            _separator1 = new Separator();
            _sbClose = new Button();

            SuspendLayout();

            // 
            // _barCollectionEditorPanel
            // 
            _barCollectionEditorPanel.Location = new Point(8, 8);
            _barCollectionEditorPanel.Name = "_barCollectionEditorPanel";
            _barCollectionEditorPanel.Size = new Size(614, 277);
            _barCollectionEditorPanel.TabIndex = 0;
            // 
            // _separator1
            // 
            _separator1.Location = new Point(8, 291);
            _separator1.Name = "separator1";
            _separator1.Size = new Size(614, 14);
            _separator1.TabIndex = 1;
            _separator1.TabStop = false;
            // 
            // _sbClose
            // 
            _sbClose.DialogResult = DialogResult.Cancel;
            _sbClose.Location = new Point(547, 313);
            _sbClose.Name = "sbClose";
            _sbClose.Size = new Size(75, 23);
            _sbClose.TabIndex = 2;
            _sbClose.Text = "Close";
            _sbClose.UseVisualStyleBackColor = true;
            // 
            // BarCollectionEditorForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = _sbClose;
            ClientSize = new Size(632, 349);
            Controls.Add(_sbClose);
            Controls.Add(_separator1);
            Controls.Add(_barCollectionEditorPanel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(394, 274);
            Name = "BarCollectionEditorForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Bars";

            ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Collection editor for bars.  Uses a collection editor panel to show the bar collection.  Returns the
        /// result the dialog as DialogResult.OK or DialogResult.Cancel
        /// </summary>
        /// <param name="context">Type descriptor context</param>
        /// <param name="provider">Service provider for site</param>
        /// <param name="value">Bar collection to edit</param>
        /// <returns>Dialog result</returns>
        public DialogResult EditBars(ITypeDescriptorContext context, IServiceProvider provider, BarCollection value)
        {
            // The panel receives the caller's collection instance, not a copy.
            _barCollectionEditorPanel.Bars = value;

            // The Close button is the CancelButton with DialogResult.Cancel, so closing with it or
            // with Esc returns Cancel.
            return ShowDialog();
        }

        public override ISite Site
        {
            get
            {
                return base.Site;
            }
            set
            {
                // Passing the site on lets the panel and its property grid reach the same services
                // as this form.
                base.Site = value;
                _barCollectionEditorPanel.Site = Site;
            }
        }


    }
}
