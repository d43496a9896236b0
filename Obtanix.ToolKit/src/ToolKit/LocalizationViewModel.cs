/*
 * Runs the localization dialog for a tool document. It shows the chosen localization add-in and
 * lets the user pick another through a selection dialog, create resource files, set localization
 * indices, or remove localization entirely. Button enablement follows whether LocalizationProvider
 * reports an add-in as assigned. IsInterfaceEnabled is cleared while a long operation runs and set
 * again afterwards. Every command reports through the IUserInteraction given to
 * SetUserInteraction, so that call must come first. The Can methods only read the stored flags.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using Obtanix.Localize;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    public class LocalizationViewModel : INotifyPropertyChanged
    {
        private bool _isIntefraceEnabled;
        private bool _isCreateResourcesButtonEnabled;
        private bool _isAutoSetIndicesButtonEnabled;
        private bool _isDeleteButtonEnabled;
        private string _localizationAddInName;
        private readonly ToolDocument _toolDocument;
        private IUserInteraction _userInteraction;

        public LocalizationViewModel(ToolDocument toolDocument)
        {
            _toolDocument = toolDocument;
            // Setting this true first turns on all three buttons; SetLocalizationButtonEnablement
            // then narrows them to whether an add-in is assigned.
            IsInterfaceEnabled = true;
            LocalizationAddInName = _toolDocument.LocalizationAddInName;
            SetLocalizationButtonEnablement();
        }

        public string LocalizationAddInName
        {
            get { return _localizationAddInName; }
            set
            {
                _localizationAddInName = value;
                SignalPropertyChanged();
            }
        }

        public bool IsInterfaceEnabled
        {
            get { return _isIntefraceEnabled; }
            set
            {
                _isIntefraceEnabled = value;
                // Writes the same value to all three button flags, so turning the interface back
                // on turns on every button, whatever LocalizationProvider reports.
                IsCreateResourcesButtonEnabled = value;
                IsAutoSetIndicesButtonEnabled = value;
                IsDeleteButtonEnabled = value;
                SignalPropertyChanged();
            }
        }

        public bool IsAutoSetIndicesButtonEnabled
        {
            get { return _isAutoSetIndicesButtonEnabled; }
            set
            {
                _isAutoSetIndicesButtonEnabled = value;
                SignalPropertyChanged();
            }
        }

        public bool IsCreateResourcesButtonEnabled
        {
            get { return _isCreateResourcesButtonEnabled; }
            set
            {
                _isCreateResourcesButtonEnabled = value;
                SignalPropertyChanged();
            }
        }

        public bool IsDeleteButtonEnabled
        {
            get { return _isDeleteButtonEnabled; }
            set
            {
                _isDeleteButtonEnabled = value;
                SignalPropertyChanged();
            }
        }

        public void SetUserInteraction(IUserInteraction userInteraction)
        {
            _userInteraction = userInteraction;
        }
        
        public bool CanAddInBrowse()
        {
            return IsInterfaceEnabled;
        }

        public void AddInBrowse()
        {
            // The selection dialog is seeded with the document's current add-in name and every
            // name the provider lists.
            string[] addInNames = LocalizationProvider.GetAvailableAddInNames();
            var viewModel = new LocalizationAddInSelectionViewModel(_toolDocument.LocalizationAddInName, addInNames);
            bool result = _userInteraction.ShowDialog(viewModel);
            if (result)
            {
                try
                {
                    // The document's setter can reject the name with ArgumentException; the
                    // displayed name then stays as it was, and the user sees the error.
                    _toolDocument.LocalizationAddInName = viewModel.SelectedAddIn.Name;
                    LocalizationAddInName = _toolDocument.LocalizationAddInName;
                }
                catch (ArgumentException e)
                {
                    _userInteraction.DisplayError("Invalid Language Translator", e.Message);
                }
            }
            // Runs whether the dialog was accepted, cancelled or rejected, so the buttons match
            // the provider afterwards.
            SetLocalizationButtonEnablement();
        }

        public void SetLocalizationButtonEnablement()
        {
            IsAutoSetIndicesButtonEnabled = LocalizationProvider.AddInAssigned;
            IsCreateResourcesButtonEnabled = LocalizationProvider.AddInAssigned;
            IsDeleteButtonEnabled = LocalizationProvider.AddInAssigned;
        }

        public bool CanCreateResources()
        {
            return IsCreateResourcesButtonEnabled;
        }

        public void CreateResources()
        {
            // Both the wait indicator and the disabled interface are undone in finally, so an
            // exception still restores them.
            _userInteraction.Wait();
            IsInterfaceEnabled = false;
            try
            {
                // Resources go into a directory named after the document file plus ".Resources",
                // so "Pump.tool" gives "Pump.tool.Resources".
                var newDirectory = new DirectoryInfo(_toolDocument.FileName + ".Resources");
                // An existing directory is reused as it is.
                if (!newDirectory.Exists)
                {
                    newDirectory.Create();
                }

                _toolDocument.CreateLocalizations(newDirectory);
                _userInteraction.InformUser(string.Empty, "Localizations were created.");
            }
            catch (Exception exception)
            {
                // Any exception, including one from creating the directory, is shown to the user
                // instead of propagating.
                _userInteraction.DisplayError("Unable to create localizations.",
                    "Unable to create localizations.\n\n" + exception.Message);
            }
            finally
            {
                IsInterfaceEnabled = true;
                _userInteraction.StopWaiting();
            }
        }

        public bool CanAutoSetIndices()
        {
            return IsAutoSetIndicesButtonEnabled;
        }

        public void AutoSetIndices()
        {
            _userInteraction.Wait();
            IsInterfaceEnabled = false;
            try
            {
                _toolDocument.SetLocalizationIndices();
                _userInteraction.InformUser(string.Empty, "Indices were set.");
            }
            catch (Exception exception)
            {
                // As with CreateResources, the error is shown and the interface is re-enabled in
                // finally.
                _userInteraction.DisplayError("Failed to set Localization Indices", exception.Message);
            }
            finally
            {
                IsInterfaceEnabled = true;
                _userInteraction.StopWaiting();
            }
        }

        public bool CanDeleteLocalization()
        {
            return IsDeleteButtonEnabled;
        }

        public void DeleteLocalization()
        {
            // Nothing is cleared unless the user answers yes.
            if (_userInteraction.WarnUserYesNo("Remove Localization",
                "Are you sure you want to remove all localization from your tool?"))
            {
                try
                {
                    _userInteraction.Wait();
                    // The provider is cleared and its culture reset before the document's add-in
                    // name is set to null; the displayed name and the buttons are then refreshed
                    // from that result. Exceptions here are not caught, and finally only stops the
                    // wait indicator.
                    LocalizationProvider.Clear();
                    LocalizationProvider.CurrentCulture = null;
                    _toolDocument.LocalizationAddInName = null;
                    LocalizationAddInName = _toolDocument.LocalizationAddInName;
                    SetLocalizationButtonEnablement();
                }
                finally
                {
                    _userInteraction.StopWaiting();
                }
            }
        }

        public bool CanClose()
        {
            // Closing is blocked while a long operation has the interface disabled.
            return IsInterfaceEnabled;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SignalPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
