/*
 * Exposes a tool document's name, version, description, help file and home-page flags as bindable
 * properties for a properties editor window. Setters write to the document and raise change
 * notifications through an expression-based helper. The name, version and description setters are
 * the exception: while localization is enabled they only re-announce the value, so edits must go
 * through the Localize dialogs, which replace the whole localized value. The constructor
 * subscribes to the document's online-view event and to the localization provider's add-in and
 * culture events, and Dispose removes those subscriptions.
 */
namespace Obtanix.ToolKit.Design {
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq.Expressions;
    using System.Windows;
    using Microsoft.Win32;

    using Obtanix.Localize;
    using Obtanix.ToolKit.Tool;

    public class ToolPropertiesEditorPanelViewModel : INotifyPropertyChanged {
        private readonly ToolDocument _toolDocument;
        private readonly IUserInteraction _userInteraction;
        private Window _view;
        private bool _isLocalizationEnabled;

        public ToolPropertiesEditorPanelViewModel(Window view, ToolDocument toolDocument, IUserInteraction userInteraction) {
            _view = view;
            this._toolDocument = toolDocument;
            this._toolDocument.OnlineViewsChanged += OnlineViewsChanged;
            this._userInteraction = userInteraction;

            // The flag is set before the provider events are hooked up, so the panel starts in the
            // current localization state before any culture or add-in change can refresh it.
            IsLocalizationEnabled = LocalizationProvider.AddInAssigned;
            LocalizationProvider.LocalizationAddInChanged += LocalizationProvider_LocalizationAddInChanged;
            LocalizationProvider.CurrentCultureChanged += LocalizationProvider_CurrentCultureChanged;
        }

        /// <summary>
        /// The provider events are reached through the type name, so they are static and would keep
        /// this instance alive until the handlers are removed here.
        /// </summary>
        public void Dispose() {
            if (this._toolDocument != null) {
                this._toolDocument.OnlineViewsChanged -= OnlineViewsChanged;
            }
            LocalizationProvider.LocalizationAddInChanged -= LocalizationProvider_LocalizationAddInChanged;
            LocalizationProvider.CurrentCultureChanged -= LocalizationProvider_CurrentCultureChanged;
        }

        public string ToolName {
            get {
                return this._toolDocument.ToolName.ToString();
            }
            set {
                // When localization is enabled, the typed text is dropped, and the notification
                // makes a bound control read the document's text back, undoing the edit on screen.
                if (!IsLocalizationEnabled) {
                    this._toolDocument.ToolName = new LocalizedString(value);
                }
                SignalPropertyChanged(() => ToolName);
            }
        }

        public string Version {
            get {
                return this._toolDocument.Version.ToString();
            }
            set {
                if (!IsLocalizationEnabled) {
                    this._toolDocument.Version = new LocalizedString(value);
                }
                SignalPropertyChanged(() => Version);
            }
        }

        public string Description {
            get {
                return this._toolDocument.Description.ToString();
            }
            set {
                if (!IsLocalizationEnabled) {
                    this._toolDocument.Description = new LocalizedString(value);
                }
                SignalPropertyChanged(() => Description);
            }
        }

        public string HelpFileName {
            get {
                return this._toolDocument.HelpFileName;
            }
            set {
                this._toolDocument.HelpFileName = value;
                SignalPropertyChanged(() => HelpFileName);
            }
        }

        public bool IsHomePageHidden {
            get {
                return this._toolDocument.HideHomePage;
            }
            set {
                // Example: with two online views, setting true shows the message and then
                // reassigns the document's current value through this property, which raises the
                // notification so a bound checkbox returns to its previous state.
                if (value && this._toolDocument.OnlineViewCount > 1) {
                    MessageBox.Show("You cannot hide the home page when there is more than one online view", "Invalid Value", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    IsHomePageHidden = this._toolDocument.HideHomePage;
                    return;
                }
                this._toolDocument.HideHomePage = value;
                SignalPropertyChanged(() => IsHomePageHidden);
            }
        }

        public bool IsToolPropertiesVisibleOnHomePage {
            get {
                return this._toolDocument.ShowPropertiesOnHomePage;
            }
            set {
                this._toolDocument.ShowPropertiesOnHomePage = value;
                SignalPropertyChanged(() => IsToolPropertiesVisibleOnHomePage);
            }
        }

        public bool IsLocalizationEnabled {
            get {
                return _isLocalizationEnabled;
            }
            set {
                this._isLocalizationEnabled = value;
                SignalPropertyChanged(() => IsLocalizationEnabled);
            }
        }

        public void LocalizeToolName() {
            var model = new EditLocalizedNameViewModel(new EditLocalizedNameView(), this._userInteraction, "Tool Name", this._toolDocument.ToolName);
            // The document is changed only on approval. The following assignment goes through the
            // ToolName setter, whose visible effect here is the change notification for the new
            // text.
            if (model.ShowDialog().Approved) {
                this._toolDocument.ToolName = model.LocalizedName;
                ToolName = this._toolDocument.ToolName.ToString();
            }
        }

        public void LocalizeVersion() {
            var model = new EditLocalizedNameViewModel(new EditLocalizedNameView(), this._userInteraction, "Version", this._toolDocument.Version);
            if (model.ShowDialog().Approved) {
                this._toolDocument.Version = model.LocalizedName;
                Version = this._toolDocument.Version.ToString();
            }
        }

        public void LocalizeDescription() {
            var model = new EditLocalizedNameViewModel(new EditLocalizedNameView(), this._userInteraction, "Description", this._toolDocument.Description);
            if (model.ShowDialog().Approved) {
                this._toolDocument.Description = model.LocalizedName;
                Description = this._toolDocument.Description.ToString();
            }
        }

        public void EditHelpFileName() {
            var browseDialog = new OpenFileDialog();
            browseDialog.Filter = "chm files (*.chm)|*.chm";
            browseDialog.Title = "Select tool help file";
            // ShowDialog returns a nullable bool, so comparing with true treats both cancel and
            // null as no selection.
            if (browseDialog.ShowDialog(_view) == true) {
                this._toolDocument.HelpFileName = browseDialog.FileName;
                HelpFileName = this._toolDocument.HelpFileName;
            }
        }

        /// <summary>
        /// Handles the document's online-view event so that a hidden home page cannot coexist with
        /// several views. Example: the count rises from 1 to 2 while HideHomePage is true, so the
        /// flag is cleared and the property is re-raised so the bound control unchecks.
        /// </summary>
        private void OnlineViewsChanged() {
            if (this._toolDocument.OnlineViewCount > 1 && this._toolDocument.HideHomePage) {
                this._toolDocument.HideHomePage = false;
                IsHomePageHidden = this._toolDocument.HideHomePage;
            }
        }

        /// <summary>
        /// The enabled flag is refreshed first so the three text setters act on the current state.
        /// When localization is on they only notify; when it is off they rebuild each document
        /// value from its ToString text.
        /// </summary>
        private void UpdateLocalizedText() {
            IsLocalizationEnabled = LocalizationProvider.AddInAssigned;
            ToolName = _toolDocument.ToolName.ToString();
            Version = _toolDocument.Version.ToString();
            Description = _toolDocument.Description.ToString();
        }

        private void LocalizationProvider_LocalizationAddInChanged(bool addInAssigned) {
            UpdateLocalizedText();
        }

        private void LocalizationProvider_CurrentCultureChanged(CultureInfo culture) {
            UpdateLocalizedText();
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify receives the lambda so the property name comes from the expression rather than a
        /// string literal. The null check skips it when nothing is subscribed.
        /// </summary>
        private void SignalPropertyChanged(Expression<Func<object>> property) {
            if (PropertyChanged != null) {
                PropertyChanged.Notify(property);
            }
        }

        #endregion
    }
}
