/*
 * Fixed-size modal dialog that lists, one line each, the discrepancies found when merging the
 * project file with the object file. The OK button is both the dialog's result and its
 * AcceptButton, so Enter closes it.
 */
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.SidBuilder
{
    public class SidSpecCoffMergeErrorDialog : Form
    {
        private PictureBox _pictureBox1;
        private ListBox _discrepenciesListBox;
        private Button _okButton;
        private Label _label1;

        /// <summary>
        /// Each element of errors must be a string; the foreach cast throws InvalidCastException on
        /// any other type. Items appear in list order.
        /// </summary>
        public SidSpecCoffMergeErrorDialog(ArrayList errors)
        {
            InitializeComponent();
            foreach (string discrepency in errors)
            {
                _discrepenciesListBox.Items.Add(discrepency);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _components != null)
            {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Forms Designer generated code

        private Container _components = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SidSpecCoffMergeErrorDialog));
            this._discrepenciesListBox = new System.Windows.Forms.ListBox();
            this._pictureBox1 = new System.Windows.Forms.PictureBox();
            this._okButton = new System.Windows.Forms.Button();
            this._label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // _discrepenciesListBox
            // 
            this._discrepenciesListBox.BackColor = System.Drawing.SystemColors.Control;
            this._discrepenciesListBox.HorizontalScrollbar = true;
            this._discrepenciesListBox.Location = new System.Drawing.Point(16, 64);
            this._discrepenciesListBox.Name = "_discrepenciesListBox";
            this._discrepenciesListBox.Size = new System.Drawing.Size(412, 160);
            this._discrepenciesListBox.TabIndex = 0;
            // 
            // _pictureBox1
            // 
            this._pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this._pictureBox1.Location = new System.Drawing.Point(24, 16);
            this._pictureBox1.Name = "pictureBox1";
            this._pictureBox1.Size = new System.Drawing.Size(32, 32);
            this._pictureBox1.TabIndex = 1;
            this._pictureBox1.TabStop = false;
            // 
            // _okButton
            // 
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Location = new System.Drawing.Point(188, 244);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(76, 24);
            this._okButton.TabIndex = 2;
            this._okButton.Text = "&OK";
            // 
            // _label1
            // 
            this._label1.Location = new System.Drawing.Point(70, 20);
            this._label1.Name = "label1";
            this._label1.Size = new System.Drawing.Size(350, 30);
            this._label1.TabIndex = 3;
            this._label1.Text = "The following is a list of discrepencies that occurred between the SID Project Fil" +
    "e and the Object File:";
            // 
            // SidSpecCoffMergeErrorDialog
            // 
            this.AcceptButton = this._okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(444, 283);
            this.Controls.Add(this._label1);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._pictureBox1);
            this.Controls.Add(this._discrepenciesListBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SidSpecCoffMergeErrorDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SID Builder";
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
