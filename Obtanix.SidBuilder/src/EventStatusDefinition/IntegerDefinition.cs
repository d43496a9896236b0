/*
 * Lets the user pick an integer width of 8, 16 or 32 bits from three radio buttons in a group box,
 * and mark it signed with a check box. IntegerSize maps the checked button to a bit count and
 * back, while IsSigned passes straight through to the check box. After designer setup the
 * constructor checks the 8-bit button, so a new control reports 8 bits, unsigned.
 */
using System.ComponentModel;

namespace Obtanix.SidBuilder.EventStatusDefinition
{
    /// <summary>
    /// The <see cref="IntegerDefinition"/> class provides the ability for a user
    /// to specify an integer size and signed/unsigned designator.
    /// </summary>
    public class IntegerDefinition : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton _rb32Bit;
        private System.Windows.Forms.RadioButton _rb16Bit;
        private System.Windows.Forms.RadioButton _rb8Bit;
        private System.Windows.Forms.CheckBox _checkBoxSigned;

        public IntegerDefinition()
        {
            InitializeComponent();
            // Without this line none of the buttons starts checked, and IntegerSize would return
            // 0.
            _rb8Bit.Checked = true;
        }

        public int IntegerSize
        {
            get
            {
                // Returns 0 only when no button is checked, because the buttons share one group
                // box and checking one clears the others.
                if (_rb8Bit.Checked.Equals(true))
                    return 8;
                else if (_rb16Bit.Checked.Equals(true))
                    return 16;
                else if (_rb32Bit.Checked.Equals(true))
                    return 32;
                else
                    return 0;
            }
            set
            {
                // Values other than 8, 16 or 32 are ignored and the previous selection stays; for
                // example, setting 64 keeps 16 if 16 was checked.
                if (value == 8)
                    _rb8Bit.Checked = true;
                else if (value == 16)
                    _rb16Bit.Checked = true;
                else if (value == 32)
                    _rb32Bit.Checked = true;
            }
        }

        public bool IsSigned
        {
            get { return _checkBoxSigned.Checked; }
            set { _checkBoxSigned.Checked = value; }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._rb32Bit = new System.Windows.Forms.RadioButton();
            this._rb16Bit = new System.Windows.Forms.RadioButton();
            this._rb8Bit = new System.Windows.Forms.RadioButton();
            this._checkBoxSigned = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this._rb32Bit);
            this.groupBox1.Controls.Add(this._rb16Bit);
            this.groupBox1.Controls.Add(this._rb8Bit);
            this.groupBox1.Location = new System.Drawing.Point(4, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(85, 99);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Integer Size";
            // 
            // _rb32Bit
            // 
            this._rb32Bit.AutoSize = true;
            this._rb32Bit.Location = new System.Drawing.Point(7, 66);
            this._rb32Bit.Name = "_rb32Bit";
            this._rb32Bit.Size = new System.Drawing.Size(52, 17);
            this._rb32Bit.TabIndex = 2;
            this._rb32Bit.TabStop = true;
            this._rb32Bit.Text = "32 Bit";
            this._rb32Bit.UseVisualStyleBackColor = true;
            // 
            // _rb16Bit
            // 
            this._rb16Bit.AutoSize = true;
            this._rb16Bit.Location = new System.Drawing.Point(7, 43);
            this._rb16Bit.Name = "_rb16Bit";
            this._rb16Bit.Size = new System.Drawing.Size(52, 17);
            this._rb16Bit.TabIndex = 1;
            this._rb16Bit.TabStop = true;
            this._rb16Bit.Text = "16 Bit";
            this._rb16Bit.UseVisualStyleBackColor = true;
            // 
            // _rb8Bit
            // 
            this._rb8Bit.AutoSize = true;
            this._rb8Bit.Location = new System.Drawing.Point(7, 20);
            this._rb8Bit.Name = "_rb8Bit";
            this._rb8Bit.Size = new System.Drawing.Size(46, 17);
            this._rb8Bit.TabIndex = 0;
            this._rb8Bit.TabStop = true;
            this._rb8Bit.Text = "8 Bit";
            this._rb8Bit.UseVisualStyleBackColor = true;
            // 
            // _checkBoxSigned
            // 
            this._checkBoxSigned.AutoSize = true;
            this._checkBoxSigned.Location = new System.Drawing.Point(95, 48);
            this._checkBoxSigned.Name = "_checkBoxSigned";
            this._checkBoxSigned.Size = new System.Drawing.Size(59, 17);
            this._checkBoxSigned.TabIndex = 1;
            this._checkBoxSigned.Text = "Signed";
            this._checkBoxSigned.UseVisualStyleBackColor = true;
            // 
            // IntegerDefinition
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._checkBoxSigned);
            this.Controls.Add(this.groupBox1);
            this.Name = "IntegerDefinition";
            this.Size = new System.Drawing.Size(166, 123);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
