/*
 * Wraps a Page for display in a page list, exposing its name, an image key chosen by whether the
 * page is shared, and UI flags for design mode, renaming and selection. Each flag setter raises
 * PropertyChanged with the property's name so bound views refresh. The constructor subscribes to
 * the page's NameChanged, so a rename from any source refreshes PageName. A request to make this
 * page current is passed on to listeners through CurrentPageChanged.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Navigation
{
    public class PageItemViewModel : INotifyPropertyChanged
    {
        #region Fields

        private bool _renamingPage;
        private bool _designing;
        private bool _isSelected;

        #endregion


        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        public event Action<PageItemViewModel> CurrentPageChanged;

        #endregion


        #region Constructors

        public PageItemViewModel(Page page, 
            [SuppressMessage("ReSharper", "SuggestBaseTypeForParameter")]bool designing)
        {
            Page = page;
            Designing = designing;
            // Page must be non-null here or this throws; this class never detaches the handler, so
            // the page holds a reference to this view model.
            Page.NameChanged += PageNameChanged;
        }

        #endregion


        #region Properties

        public Page Page { get; private set; }

        public bool Designing
        {
            get { return _designing; }
            private set
            {
                _designing = value;
                SignalPropertyChanged("Designing");
            }
        }

        public bool RenamingPage
        {
            get { return _renamingPage; }
            set
            {
                _renamingPage = value;
                SignalPropertyChanged("RenamingPage");
            }
        }

        public string PageItemImageKey
        {
            // Computed on each read, so a change in IsShared reaches the view only when
            // SignalPageItemImageChanged is called.
            get { return Page.IsShared ? "PageSharingXAML" : "PageXAML"; }
        }

        public string PageName
        {
            get { return Page.DisplayName; }
            // This setter raises no notification itself; PageName refreshes through the page's
            // NameChanged handler below.
            set { Page.Name = new Localize.LocalizedString(value); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                SignalPropertyChanged("IsSelected");
            }
        }

        #endregion


        #region Methods

        #region Public

        public override string ToString()
        {
            return PageName;
        }

        public void ChangeCurrentPage()
        {
            // Passes this item so the listener knows which page to make current; does nothing
            // without subscribers.
            if (CurrentPageChanged != null) CurrentPageChanged(this);
        }

        public void RenamePageFinished()
        {
            RenamingPage = false;
        }

        public bool CanAlwaysExecute()
        {
            return true;
        }

        public void SignalPageItemImageChanged()
        {
            SignalPropertyChanged("PageItemImageKey");
        }

        public void ModeChanged(bool designing)
        {
            Designing = designing;
        }

        #endregion


        #region Private

        private void SignalPropertyChanged(string propertyName)
        {
            // With no subscribers nothing is raised, as for the Designing assignment made in the
            // constructor.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void PageNameChanged(Page obj)
        {
            SignalPropertyChanged("PageName");
        }

        #endregion

        #endregion
    }
}
