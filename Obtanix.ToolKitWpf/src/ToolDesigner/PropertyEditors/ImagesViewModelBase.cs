/*
 * Serves as the base class for one image source in the selection panel. It holds all image view
 * models, the selected subset, a shared user-interaction service and the current thumbnail size.
 * Subclasses supply the session hooks SelectionStarting and SelectionFinished. Their ToString
 * override becomes the display Name. Changing ThumbnailSize resizes every existing image view
 * model. Subclasses call SetThumbnailSize for images they add later.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKitWpf.Converters;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public abstract class ImagesViewModelBase : INotifyPropertyChanged
    {
        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion events

        #region data

        private ListViewThumbnailSize _thumbnailSize;

        #endregion data

        #region constructor

        /// <summary>
        /// Only the size is stored, because no image view models exist yet to apply it to.
        /// </summary>
        public ImagesViewModelBase(ListViewThumbnailSize thumbnailSize)
        {
            _thumbnailSize = thumbnailSize;
            ImageViewModels = new ObservableCollection<ImageViewModel>();
            SelectedImageViewModels = new ObservableCollection<ImageViewModel>();
        }

        #endregion constructor

        #region properties

        /// <summary>
        /// The display name comes from the subclass's ToString override.
        /// </summary>
        public string Name => ToString();
        public abstract void SelectionStarting();
        public abstract void SelectionFinished();

        public ObservableCollection<ImageViewModel> ImageViewModels { get; private set; }
        public ObservableCollection<ImageViewModel> SelectedImageViewModels { get; private set; }
        public IUserInteraction UserInteraction { get; set; }
        public ListViewThumbnailSize ThumbnailSize
        {
            get => _thumbnailSize;
            set
            {
                _thumbnailSize = value;
                foreach (var imageViewModel in ImageViewModels)
                {
                    SetThumbnailSize(imageViewModel);
                }

                SignalPropertyChanged(nameof(ThumbnailSize));
            }
        }
        /// <summary>
        /// True when this source has at least one selected image; the panel's CanSelect checks it
        /// across all sources.
        /// </summary>
        public bool CanSelect { get => SelectedImageViewModels.Count > 0; }
        #endregion properties

        #region methods
        protected void SetThumbnailSize(ImageViewModel imageViewModel)
        {
            // Small maps to 20 pixels square, Medium to 72 and Large to 144, and any other value
            // falls back to 20. Height is set before width, and each assignment raises its own
            // notifications.
            switch (_thumbnailSize)
            {
                case ListViewThumbnailSize.Small:
                    imageViewModel.ThumbnailHeight = 20;
                    imageViewModel.ThumbnailWidth = 20;
                    break;
                case ListViewThumbnailSize.Medium:
                    imageViewModel.ThumbnailHeight = 72;
                    imageViewModel.ThumbnailWidth = 72;
                    break;
                case ListViewThumbnailSize.Large:
                    imageViewModel.ThumbnailHeight = 144;
                    imageViewModel.ThumbnailWidth = 144;
                    break;
                default:
                    imageViewModel.ThumbnailHeight = 20;
                    imageViewModel.ThumbnailWidth = 20;
                    break;
            }
        }

        protected void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion methods
    }
}
