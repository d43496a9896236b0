/*
 * Collects error, warning and information messages through the IUserMessages methods into three
 * lists, and shows them only when DisplayMessages runs. DisplayMessages rebuilds the list view
 * from the lists and puts the error and warning counts in the status strip. Adding or clearing
 * messages never touches the list view, so callers fill the lists first and then call
 * DisplayMessages.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System;
using System.Windows.Forms;

namespace Obtanix.SidBuilder
{
    /// <summary>
    /// Panel that lists errors, warnings and information messages.
    /// </summary>
    public partial class MessagesPanel : UserControl, Obtanix.Sid.IUserMessages
    {
        List<string> _errors = new List<string>();
        List<string> _warnings = new List<string>();
        List<string> _information = new List<string>();
        /// <summary>
        /// Column 1 is the description column; column 0 holds only the category icon. These statics
        /// are shared by every panel.
        /// </summary>
        static int _messageColumnIndex = 1;
        /// <summary>
        /// These are indices into imageList, matching the order in which the constructor adds the
        /// Error, Warning and Information images; reordering those Add calls changes which icon
        /// each row gets.
        /// </summary>
        static int _errorIconIndex = 0;
        static int _warningIconIndex = 1;
        static int _informationIconIndex = 2;

        public MessagesPanel()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            this.imageList.Images.Add(Properties.Resources.Error);
            this.imageList.Images.Add(Properties.Resources.Warning);
            this.imageList.Images.Add(Properties.Resources.Information);

            this.messagesListView.AutoResizeColumn(_messageColumnIndex, ColumnHeaderAutoResizeStyle.HeaderSize);
        }

        #region IUserMessages Members
        public void AddError(string error)
        {
            this._errors.Add(error);
        }

        public void AddWarning(string warning)
        {
            this._warnings.Add(warning);
        }

        public void AddInformation(string information)
        {
            this._information.Add(information);
        }

        public void ClearMessages()
        {
            // Only the stored messages are cleared. The list view and status labels keep their old
            // contents until DisplayMessages runs again.
            this._errors.Clear();
            this._warnings.Clear();
            this._information.Clear();
        }
        #endregion IUserMessages Members

        public bool ContainsMessages
        {
            get { return this.ErrorCount > 0 || this.WarningCount > 0 || this.InformationCount > 0; }
        }

        public int ErrorCount
        {
            get { return this._errors.Count; }
        }

        public int WarningCount
        {
            get { return this._warnings.Count; }
        }

        public int InformationCount
        {
            get { return this._information.Count; }
        }

        /// <summary>
        /// Each error is followed by "; ", so errors "a" and "b" give "a; b; ". With no errors the
        /// result is an empty string.
        /// </summary>
        public string ErrorsAsString
        {
            get
            {
                string retVal = string.Empty;
                foreach (string error in this._errors)
                {
                    retVal += error + "; ";
                }

                return retVal;
            }
        }

        public void DisplayMessages()
        {
            this.messagesListView.Items.Clear();
            // The singular form is used only for exactly one: 0 gives "0 Errors", 1 gives "1
            // Error" and 3 gives "3 Errors". Information messages get no count label.
            this.errorsToolStripStatusLabel.Text = (this._errors.Count == 1) ?
                "1 Error" : this._errors.Count.ToString() + " Errors";

            if (this._errors.Count > 0)
            {
                foreach (string error in this._errors)
                {
                    // Each row has empty text plus an image index in the icon column, with the
                    // message as the column 1 subitem. Rows go in the order errors, warnings, then
                    // information.
                    ListViewItem lvi = new ListViewItem(string.Empty, _errorIconIndex);
                    lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, error));
                    this.messagesListView.Items.Add(lvi);
                }
            }

            this.warningsToolStripStatusLabel.Text = (this._warnings.Count == 1) ?
                "1 Warning" : this._warnings.Count.ToString() + " Warnings";

            if (this._warnings.Count > 0)
            {
                foreach (string warn in this._warnings)
                {
                    ListViewItem lvi = new ListViewItem(string.Empty, _warningIconIndex);
                    lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, warn));
                    this.messagesListView.Items.Add(lvi);
                }
            }

            if (this._information.Count > 0)
            {
                foreach (string info in this._information)
                {
                    ListViewItem lvi = new ListViewItem(string.Empty, _informationIconIndex);
                    lvi.SubItems.Add(new ListViewItem.ListViewSubItem(lvi, info));
                    this.messagesListView.Items.Add(lvi);
                }
            }

            this.messagesListView.AutoResizeColumn(_messageColumnIndex, ColumnHeaderAutoResizeStyle.HeaderSize);
        }

        /// <summary>
        /// The description column is re-fitted to its header width on every resize, as the
        /// constructor and DisplayMessages also do.
        /// </summary>
        private void MessagesPanel_Resize(object sender, EventArgs e)
        {
            this.messagesListView.AutoResizeColumn(_messageColumnIndex, ColumnHeaderAutoResizeStyle.HeaderSize);
        }
    }
}
