/*
 * Backs a property editor for a navigation button's action: it reads and writes the
 * NavigationAction child of a category editor model and, when one item is edited, offers one page
 * choice per view. The constructor checks whether that child is a MergedPropertyModel; if so,
 * several items are edited at once and the first target supplies the descriptor, otherwise the
 * single model's target does. Page mappings are built from the descriptor's view-to-page GUID
 * table only in the single case, and rebuilt on every write of NavigationAction. Descriptor
 * changes are relayed to this object's listeners until Dispose unhooks the handler and disposes
 * the mappings.
 */
namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using ActiproSoftware.Windows.Controls.Grids.PropertyData;
    using Obtanix.ToolKit;
    using Obtanix.ToolKit.Navigation;
    using Obtanix.ToolKit.Tool;

    public class PageNavigationEditorViewModel : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// The NavigationAction child is looked up again on every get and set of NavigationAction
        /// rather than cached.
        /// </summary>
        private readonly CategoryEditorModel _categoryEditorModel;
        private NavigationButtonDescriptor _navigationButtonDescriptor;
        /// <summary>
        /// Fixed in the constructor; while true, page mappings are never built and
        /// AllowPageSelection stays false.
        /// </summary>
        private bool _isMergedPropertyModel;

        public event PropertyChangedEventHandler PropertyChanged;

        public PageNavigationEditorViewModel(CategoryEditorModel categoryEditorModel)
        {
            this._categoryEditorModel = categoryEditorModel;

            MergedPropertyModel pm = this._categoryEditorModel.Children[ "NavigationAction" ] as MergedPropertyModel;

            if (pm != null)
            {
                this._isMergedPropertyModel = true;
                // A merged model's Target is cast to an array of the selected objects, and only
                // element 0 is watched for changes and used for page mappings.
                this._navigationButtonDescriptor = (NavigationButtonDescriptor)((object[])pm.Target)[ 0 ];
            }
            else
            {
                this._navigationButtonDescriptor = (NavigationButtonDescriptor)( (PropertyDescriptorPropertyModel)this._categoryEditorModel.Children[ "NavigationAction" ] ).Target;
            }

            // Lets descriptor changes raise PropertyChanged here; Dispose removes this handler.
            this._navigationButtonDescriptor.PropertyChanged += this._navigationButtonDescriptor_PropertyChanged;

            this.PageMappings = new List<PageMapping>();

            if (this._isMergedPropertyModel == false)
            {
                this.PopulatePageMappings();
            }
        }

        /// <summary>
        /// Unhooks the descriptor handler and disposes each mapping's pages view model.
        /// </summary>
        public void Dispose()
        {
            this._navigationButtonDescriptor.PropertyChanged -= this._navigationButtonDescriptor_PropertyChanged;

            foreach (PageMapping mapping in this.PageMappings)
            {
                mapping.Dispose();
            }
        }

        public PageNavigationAction NavigationAction
        {
            get
            {
                MergedPropertyModel pm = this._categoryEditorModel.Children[ "NavigationAction" ] as MergedPropertyModel;

                if (pm != null)
                {
                    // Values of a merged model is read as a list and entry 0 is returned, so with
                    // mixed actions the first item's action is shown.
                    return (PageNavigationAction)((System.Collections.IList)pm.Values)[ 0 ];
                }

                return (PageNavigationAction)( (PropertyDescriptorPropertyModel)this._categoryEditorModel.Children[ "NavigationAction" ] ).Value;
            }

            set
            {
                MergedPropertyModel pm = this._categoryEditorModel.Children[ "NavigationAction" ] as MergedPropertyModel;

                if (pm != null)
                {
                    pm.Value = value;
                }
                else
                {
                    ( (PropertyDescriptorPropertyModel)this._categoryEditorModel.Children[ "NavigationAction" ] ).Value = value;
                }

                // The list is rebuilt from the descriptor's current mapping table on each write of
                // the action.
                if (this._isMergedPropertyModel == false)
                {
                    this.PopulatePageMappings();
                }

                this.SignalPropertyChanged( "NavigationAction" );
                // AllowPageSelection is derived from the action, so bound controls are told to
                // read it again.
                this.SignalPropertyChanged( "AllowPageSelection" );
            }
        }

        public List<PageMapping> PageMappings { get; private set; }

        public bool AllowPageSelection
        {
            get
            {
                // True only for a single item whose action is going to a page.
                return this._isMergedPropertyModel == false && this.NavigationAction == PageNavigationAction.Page;
            }
        }

        /// <summary>
        /// Creates one PageMapping per key of ViewToPageGuidMappings, in the table's enumeration
        /// order; an empty table leaves the list empty.
        /// </summary>
        private void PopulatePageMappings()
        {
            this.PageMappings.Clear();

            foreach (var kvp in this._navigationButtonDescriptor.ViewToPageGuidMappings)
            {
                this.PageMappings.Add( new PageMapping( this._navigationButtonDescriptor, kvp.Key ) );
            }
        }

        private void SignalPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
            }
        }

        /// <summary>
        /// Forwards the descriptor's own property name and always adds AllowPageSelection, which
        /// reads the action.
        /// </summary>
        private void _navigationButtonDescriptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.SignalPropertyChanged( e.PropertyName );
            this.SignalPropertyChanged( "AllowPageSelection" );
        }

        /// <summary>
        /// One row of the page table: a view of the descriptor, the page its GUID maps to, and a
        /// PagesViewModel listing the pages that can be picked for that view.
        /// </summary>
        public class PageMapping : IDisposable, INotifyPropertyChanged
        {
            private readonly NavigationButtonDescriptor _descriptor;
            private readonly BaseView                   _baseView;
            private PagesViewModel                      _pagesViewModel;

            public event PropertyChangedEventHandler PropertyChanged;

            public PageMapping(NavigationButtonDescriptor navigationButtonDescriptor, BaseView view)
            {
                this._descriptor = navigationButtonDescriptor;
                this._baseView = view;
                // Each mapping creates and owns its pages view model; Dispose releases it.
                this._pagesViewModel = new PagesViewModel( _baseView, navigationButtonDescriptor.PagesServiceProvider, null, true, 0 );
            }

            public void Dispose()
            {
                this._pagesViewModel.Dispose();
            }

            public IPageContainer Page
            {
                get
                {
                    // Returns null when the view has no entry or maps to Guid.Empty; otherwise the
                    // stored GUID is passed to GetPage on the pages view model.
                    if (this._descriptor.ViewToPageGuidMappings.ContainsKey( this._baseView ) == false ||
                        this._descriptor.ViewToPageGuidMappings[ this._baseView ].Equals( Guid.Empty ) == true)
                    {
                        return null;
                    }

                    return this._pagesViewModel.GetPage( this._descriptor.ViewToPageGuidMappings[ this._baseView ] );
                }

                // Setting null stores Guid.Empty for the view, which the getter then reads back as
                // null; Clear relies on this.
                set { this._descriptor.SetPageGuid( this._baseView, value == null ? Guid.Empty : value.Guid ); }
            }

            public string View
            {
                // Shows the view's Name converted with ToString.
                get { return this._baseView.Name.ToString(); }
            }

            public System.Collections.ObjectModel.ObservableCollection<PageContainerViewModel> PageContainerViewModels
            {
                get { return this._pagesViewModel.PageContainerViewModels; }
            }

            public bool CanClear()
            {
                return this.Page != null;
            }

            /// <summary>
            /// PropertyChanged for Page is raised here by hand because the setter only updates the
            /// descriptor and notifies no one.
            /// </summary>
            public void Clear()
            {
                this.Page = null;

                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged( this, new PropertyChangedEventArgs( "Page" ) );
                }
            }
        }
    }
}
