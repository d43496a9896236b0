using System.Windows.Forms;

namespace Obtanix.SidBuilder
{
    partial class MessagesPanel
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.messagesListView = new System.Windows.Forms.ListView();
            this.categoryHeader = new System.Windows.Forms.ColumnHeader();
            this.descriptionHeader = new System.Windows.Forms.ColumnHeader();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.errorsToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.warningsToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // messagesListView
            // 
            this.messagesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.categoryHeader,
            this.descriptionHeader});
            this.messagesListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.messagesListView.FullRowSelect = true;
            this.messagesListView.GridLines = true;
            this.messagesListView.Location = new System.Drawing.Point(0, 0);
            this.messagesListView.MultiSelect = false;
            this.messagesListView.Name = "messagesListView";
            this.messagesListView.Size = new System.Drawing.Size(385, 282);
            this.messagesListView.SmallImageList = this.imageList;
            this.messagesListView.TabIndex = 0;
            this.messagesListView.UseCompatibleStateImageBehavior = false;
            this.messagesListView.View = System.Windows.Forms.View.Details;
            // 
            // categoryHeader
            // 
            this.categoryHeader.Text = "";
            this.categoryHeader.Width = 20;
            // 
            // descriptionHeader
            // 
            this.descriptionHeader.Text = "Description";
            this.descriptionHeader.Width = 70;
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.errorsToolStripStatusLabel,
            this.warningsToolStripStatusLabel});
            this.statusStrip.Location = new System.Drawing.Point(0, 282);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(385, 22);
            this.statusStrip.SizingGrip = false;
            this.statusStrip.TabIndex = 1;
            // 
            // errorsToolStripStatusLabel
            // 
            this.errorsToolStripStatusLabel.Image = global::Obtanix.SidBuilder.Properties.Resources.Error;
            this.errorsToolStripStatusLabel.Name = "errorsToolStripStatusLabel";
            this.errorsToolStripStatusLabel.Size = new System.Drawing.Size(52, 17);
            this.errorsToolStripStatusLabel.Text = "Errors";
            // 
            // warningsToolStripStatusLabel
            // 
            this.warningsToolStripStatusLabel.Image = global::Obtanix.SidBuilder.Properties.Resources.Warning;
            this.warningsToolStripStatusLabel.Name = "warningsToolStripStatusLabel";
            this.warningsToolStripStatusLabel.Size = new System.Drawing.Size(68, 17);
            this.warningsToolStripStatusLabel.Text = "Warnings";
            // 
            // MessagesPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.messagesListView);
            this.Controls.Add(this.statusStrip);
            this.Name = "MessagesPanel";
            this.Size = new System.Drawing.Size(385, 304);
            this.Resize += new System.EventHandler(this.MessagesPanel_Resize);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListView messagesListView;
        private System.Windows.Forms.ColumnHeader categoryHeader;
        private System.Windows.Forms.ColumnHeader descriptionHeader;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel errorsToolStripStatusLabel;
        private System.Windows.Forms.ToolStripStatusLabel warningsToolStripStatusLabel;
        private System.Windows.Forms.ImageList imageList;
    }
}
