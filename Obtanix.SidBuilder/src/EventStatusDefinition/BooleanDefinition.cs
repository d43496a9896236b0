/*
 * Lets the user pick a boolean size of 1 or 8 bits with two radio buttons sharing one group box,
 * so at most one is checked, and the constructor checks 8 bits as the default.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.SidBuilder.EventStatusDefinition {
    public class BooleanDefinition : System.Windows.Forms.UserControl {
        #region Variables
            /// <summary> 
            /// Required designer variable.
            /// </summary>
            private System.ComponentModel.IContainer components;
            private GroupBox groupBox1;
            private RadioButton _rb8Bit;
            private RadioButton _rb1Bit;
		#endregion

		#region Methods


		public BooleanDefinition() {
				// This call is required by the Windows Form Designer.
				InitializeComponent();
                _rb8Bit.Checked = true;

		}
			

			/// <summary> 
			/// Clean up any resources being used.
			/// </summary>
			protected override void Dispose( bool disposing )
			{
				if(disposing && components != null)
				{
					components.Dispose();
				}
				base.Dispose( disposing );
			}
			
			#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._rb1Bit = new System.Windows.Forms.RadioButton();
            this._rb8Bit = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this._rb1Bit);
            this.groupBox1.Controls.Add(this._rb8Bit);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(90, 72);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Boolean Size";
            // 
            // _rb1Bit
            // 
            this._rb1Bit.AutoSize = true;
            this._rb1Bit.Location = new System.Drawing.Point(6, 19);
            this._rb1Bit.Name = "_rb1Bit";
            this._rb1Bit.Size = new System.Drawing.Size(46, 17);
            this._rb1Bit.TabIndex = 1;
            this._rb1Bit.TabStop = true;
            this._rb1Bit.Text = "1 Bit";
            this._rb1Bit.UseVisualStyleBackColor = true;
            // 
            // _rb8Bit
            // 
            this._rb8Bit.AutoSize = true;
            this._rb8Bit.Location = new System.Drawing.Point(6, 40);
            this._rb8Bit.Name = "_rb8Bit";
            this._rb8Bit.Size = new System.Drawing.Size(46, 17);
            this._rb8Bit.TabIndex = 0;
            this._rb8Bit.TabStop = true;
            this._rb8Bit.Text = "8 Bit";
            this._rb8Bit.UseVisualStyleBackColor = true;
            // 
            // BooleanDefinition
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "BooleanDefinition";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// The getter maps the checked button to 1 or 8 and falls back to 0 if neither is checked.
		/// The setter accepts only 1 or 8 and leaves the selection as it is for any other value.
		/// </summary>
		public int BooleanSize
		{
			get
			{
				if(_rb1Bit.Checked == true)
				{
					return 1;
				}
				else  if(_rb8Bit.Checked == true)
				{
					return 8;
				}
				else
				{
					return 0;
				}
			}
			set
			{
				if(value == 1)
				{
					_rb1Bit.Checked = true;
				}
				else if(value ==8)
				{
					_rb8Bit.Checked = true;
				}
			}
		}
        #endregion
    }
}
