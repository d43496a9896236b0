/*
 * Shows a ToolDocument's name, version, description, home-page options and help file in a
 * properties panel and writes the panel's edits back into the document. Plain text edits of name,
 * version and description are listened to only while no localization add-in is assigned; with an
 * add-in, those values are changed through the localized-name dialogs. Changes of add-in or
 * culture refresh the panel texts. The document's online view count governs the hide-home-page
 * option: it cannot be set, and is cleared, while more than one online view exists.
 */
using System;
using System.Windows.Forms;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    internal class ToolPropertiesEditorPanelController : IDisposable
    {
        private ToolPropertiesEditorPanel _toolPropertiesEditorPanel;
        private ToolDocument _toolDocument;
        private IWin32Window _owner;

        public ToolPropertiesEditorPanelController(ToolPropertiesEditorPanel toolPropertiesEditorPanel, ToolDocument toolDocument, IWin32Window owner)
        {
            _toolPropertiesEditorPanel = toolPropertiesEditorPanel;
            _toolDocument = toolDocument;
            _toolDocument.OnlineViewCountChanged += OnlineViewCountChanged;
            _owner = owner;

            _toolPropertiesEditorPanel.ToolNameText = _toolDocument.ToolName.ToString();
            _toolPropertiesEditorPanel.VersionText = _toolDocument.Version.ToString();
            _toolPropertiesEditorPanel.DescriptionText = _toolDocument.Description.ToString();
            _toolPropertiesEditorPanel.HideHomePage = _toolDocument.HideHomePage;
            _toolPropertiesEditorPanel.ShowToolPropertiesOnHomePage = _toolDocument.ShowPropertiesOnHomePage;
            _toolPropertiesEditorPanel.HelpFileText = _toolDocument.HelpFileName;

            _toolPropertiesEditorPanel.LocalizeToolNameRequest += LocalizeToolNameText;
            _toolPropertiesEditorPanel.LocalizeVersionRequest += LocalizeVersionText;
            _toolPropertiesEditorPanel.LocalizeDescriptionRequest += LocalizeDescriptionText;
            _toolPropertiesEditorPanel.HideHomePageChangeRequest += HideHomePageChanged;
            _toolPropertiesEditorPanel.ShowToolPropertiesChangeRequest += ShowToolPropertiesChanged;
            _toolPropertiesEditorPanel.HelpFileNameChangeRequest += EditHelpFileName;
            _toolPropertiesEditorPanel.LocalizationEnabled(LocalizationProvider.AddInAssigned);

            // Text-change handlers are attached only without a localization add-in, so typed text
            // cannot overwrite localized values.
            ListenToToolPropertiesEditor(!LocalizationProvider.AddInAssigned);

            LocalizationProvider.LocalizationAddInChanged += LocalizationProvider_LocalizationAddInChanged;
            LocalizationProvider.CurrentCultureChanged += LocalizationProvider_CurrentCultureChanged;
        }

        public void Dispose()
        {
            // Removing an event handler that was never added has no effect, so this is harmless
            // when the text handlers were never attached.
            ListenToToolPropertiesEditor(false);
            _toolPropertiesEditorPanel.HideHomePageChangeRequest -= HideHomePageChanged;
            _toolPropertiesEditorPanel.ShowToolPropertiesChangeRequest -= ShowToolPropertiesChanged;
            _toolPropertiesEditorPanel.LocalizeToolNameRequest -= LocalizeToolNameText;
            _toolPropertiesEditorPanel.LocalizeVersionRequest -= LocalizeVersionText;
            _toolPropertiesEditorPanel.LocalizeDescriptionRequest -= LocalizeDescriptionText;
            _toolPropertiesEditorPanel.HelpFileNameChangeRequest -= EditHelpFileName;

            if (_toolDocument != null)
            {
                _toolDocument.OnlineViewCountChanged -= OnlineViewCountChanged;
            }

            LocalizationProvider.LocalizationAddInChanged -= LocalizationProvider_LocalizationAddInChanged;
            LocalizationProvider.CurrentCultureChanged -= LocalizationProvider_CurrentCultureChanged;
        }

        private void ListenToToolPropertiesEditor(bool listen)
        {
            // Attaches or detaches the name, version and description text-change handlers as one
            // group.
            if (listen)
            {
                _toolPropertiesEditorPanel.ToolNameChangeRequest += ToolNameTextChanged;
                _toolPropertiesEditorPanel.VersionChangeRequest += VersionTextChanged;
                _toolPropertiesEditorPanel.DescriptionChangeRequest += DescriptionTextChanged;
            }
            else
            {
                _toolPropertiesEditorPanel.ToolNameChangeRequest -= ToolNameTextChanged;
                _toolPropertiesEditorPanel.VersionChangeRequest -= VersionTextChanged;
                _toolPropertiesEditorPanel.DescriptionChangeRequest -= DescriptionTextChanged;
            }
        }

        private void ToolNameTextChanged(string toolName)
        {
            // Each typed change replaces the document value with a new LocalizedString built from
            // the text.
            _toolDocument.ToolName = new LocalizedString(toolName);
        }
        
        private void VersionTextChanged(string version)
        {
            _toolDocument.Version = new LocalizedString(version);
        }

        private void DescriptionTextChanged(string description)
        {
            _toolDocument.Description = new LocalizedString(description);
        }

        private void LocalizeToolNameText()
        {
            using (var dialog = new EditLocalizedNameDialog("Tool Name", _toolDocument.ToolName))
            {
                dialog.ShowDialog(_owner);
                // The dialog's value is stored whatever the dialog returns, then the panel text is
                // refreshed from the document so it shows the value for the current culture.
                _toolDocument.ToolName = dialog.LocalizedName;
                _toolPropertiesEditorPanel.ToolNameText = _toolDocument.ToolName.ToString();
            }
        }
        
        private void LocalizeVersionText()
        {
            
            using (var dialog = new EditLocalizedNameDialog("Version", _toolDocument.Version))
            {
                dialog.ShowDialog(_owner);
                _toolDocument.Version = dialog.LocalizedName;
                _toolPropertiesEditorPanel.VersionText = _toolDocument.Version.ToString();
            }
        }

        private void LocalizeDescriptionText()
        {
            using (var dialog = new EditLocalizedNameDialog("Description", _toolDocument.Description))
            {
                dialog.ShowDialog(_owner);
                _toolDocument.Description = dialog.LocalizedName;
                _toolPropertiesEditorPanel.DescriptionText = _toolDocument.Description.ToString();
            }
        }

        private void HideHomePageChanged(bool hideHomePage)
        {
            // Example: with OnlineViewCount 2, checking hide shows the message and resets the
            // checkbox to the document's current value; with a count of 0 or 1 the change is
            // stored.
            if (hideHomePage && _toolDocument.OnlineViewCount > 1)
            {
                MessageBox.Show(_toolPropertiesEditorPanel, "You cannot hide the home page when there is more than one online view", "Invalid Value", MessageBoxButtons.OK, MessageBoxIcon.Information);
                _toolPropertiesEditorPanel.HideHomePage = _toolDocument.HideHomePage;
            }
            else
            {
                _toolDocument.HideHomePage = hideHomePage;
            }
        }

        private void ShowToolPropertiesChanged(bool showToolPropertiesOnHomePage)
        {
            _toolDocument.ShowPropertiesOnHomePage = showToolPropertiesOnHomePage;
        }

        private void EditHelpFileName()
        {
            using (var dialog = new OpenFileDialog())
            {
                // Only .chm help files can be picked; on cancel the document and panel keep their
                // current values.
                dialog.Filter = "chm files (*.chm)|*.chm";
                dialog.Title = "Select tool help file";
                if (dialog.ShowDialog(_toolPropertiesEditorPanel) == DialogResult.OK)
                {
                    _toolDocument.HelpFileName = dialog.FileName;
                    _toolPropertiesEditorPanel.HelpFileText = _toolDocument.HelpFileName;
                }
            }
        }

        private void OnlineViewCountChanged(int newCount)
        {
            // When a second online view appears, a hidden home page is unhidden and the panel
            // checkbox updated, keeping the rule enforced in HideHomePageChanged.
            if (newCount > 1)
            {
                if (_toolDocument.HideHomePage)
                {
                    _toolDocument.HideHomePage = false;
                    _toolPropertiesEditorPanel.HideHomePage = _toolDocument.HideHomePage;
                }
            }
        }

        /// <summary>
        /// Re-reads the three localizable values, whose ToString text depends on the current
        /// culture and add-in.
        /// </summary>
        private void UpdateLocalizedText()
        {
            _toolPropertiesEditorPanel.LocalizationEnabled(LocalizationProvider.AddInAssigned);
            _toolPropertiesEditorPanel.ToolNameText = _toolDocument.ToolName.ToString();
            _toolPropertiesEditorPanel.VersionText = _toolDocument.Version.ToString();
            _toolPropertiesEditorPanel.DescriptionText = _toolDocument.Description.ToString();
        }

        private void LocalizationProvider_LocalizationAddInChanged(bool addInAssigned)
        {
            // Switches typed text editing off when an add-in is assigned and back on when it is
            // removed, then refreshes the texts.
            ListenToToolPropertiesEditor(!addInAssigned);
            UpdateLocalizedText();
        }

        private void LocalizationProvider_CurrentCultureChanged(System.Globalization.CultureInfo culture)
        {
            UpdateLocalizedText();
        }
    }
}
