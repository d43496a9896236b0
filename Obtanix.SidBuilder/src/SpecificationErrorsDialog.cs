/*
 * Builds the validation dialog in code, with a header label docked at the top, the messages panel
 * filling the middle and a button bar docked at the bottom. The caller fills UserMessages before
 * showing the form. OnLoad then picks the header text and decides whether OK shows, from the error
 * count.
 */
using System;
using System.Windows.Forms;

namespace Obtanix.SidBuilder
{
    /// <summary>
    /// Shows the errors and warnings that validating a project collected in UserMessages. With
    /// errors only Cancel is offered; with warnings alone, OK lets the save go on.
    /// </summary>
    internal class SpecificationErrorsDialog : Form
    {
        private readonly MessagesPanel _messagesPanel;
        private readonly Label _headerLabel;
        private readonly Button _okButton;

        public SpecificationErrorsDialog()
        {
            Text = "SID Project Validation";
            ClientSize = new System.Drawing.Size(560, 380);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;

            _headerLabel = new Label { Dock = DockStyle.Top, Height = 36, Padding = new Padding(8, 8, 8, 0) };
            _messagesPanel = new MessagesPanel { Dock = DockStyle.Fill };
            var buttonPanel = new Panel { Dock = DockStyle.Bottom, Size = new System.Drawing.Size(560, 40) };
            _okButton = new Button { Text = "&OK", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(394, 8),
                                     Anchor = AnchorStyles.Top | AnchorStyles.Right };
            var cancelButton = new Button { Text = "&Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(475, 8),
                                            Anchor = AnchorStyles.Top | AnchorStyles.Right };
            buttonPanel.Controls.AddRange(new Control[] { _okButton, cancelButton });
            // Docked controls lay out from the last added to the first. The button bar and header
            // therefore take their edges first, and the messages panel fills what is left.
            Controls.Add(_messagesPanel);
            Controls.Add(_headerLabel);
            Controls.Add(buttonPanel);
            AcceptButton = _okButton;
            CancelButton = cancelButton;
        }

        public MessagesPanel UserMessages
        {
            get { return _messagesPanel; }
        }

        protected override void OnLoad(EventArgs e)
        {
            // The error count is read once, at load, so messages added to UserMessages after this
            // are not reflected. With no errors at all, the warnings header shows.
            bool hasErrors = _messagesPanel.ErrorCount > 0;
            _headerLabel.Text = hasErrors
                ? "The SID project has errors. Correct them before saving."
                : "The SID project has warnings. Click OK to save it anyway.";
            // Once OK is hidden, Cancel (also the Escape button) is the only button left to close
            // the dialog.
            _okButton.Visible = !hasErrors;
            _messagesPanel.DisplayMessages();
            base.OnLoad(e);
        }
    }
}
