/*
 * Combines several image sources into one picker: the tool's own images come first, followed by
 * one entry per shared image library. A selection session starts with SelectionStarting, which
 * stores a callback, tells each source to begin and sets IsSelecting. Select gathers the chosen
 * images from every source in list order, lets each source finish, which commits the tool-image
 * edits, then passes the images to the callback. CancelSelection only clears the flag, so no
 * source finishes and the tool-image edits are not committed. The thumbnail size is persisted in
 * the application properties and pushed to every source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class ImageSelectionPanelViewModel : INotifyPropertyChanged
    {
        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion events

        #region data

        private bool _isSelecting;
        private ImagesViewModelBase _selectedLibrary;

        private IDictionary<string, ImagesViewModelBase> _imageLibraryMap = new Dictionary<string, ImagesViewModelBase>();

        private Action<IEnumerable<ISerializableImage>> _selectionFinished;

        #endregion data

        #region constructors

        public ImageSelectionPanelViewModel()
        {
            // Index 0 is always the tool-image source; the UserInteraction getter and the default
            // selection rely on that position.
            ImageLibraries = new ObservableCollection<ImagesViewModelBase>
            {
                // Create the tool image view model
                new ToolImagesViewModel(ThumbnailSize)
            };

            // add all the libraries
            foreach (ImageLibrary imageLibrary in ToolKitApplication.LibraryImageProvider.Libraries)            
                ImageLibraries.Add(new LibraryImagesViewModel(imageLibrary, ThumbnailSize));

            // Reassigning the stored size runs the setter, which applies the size to every
            // source's existing image view models. Library sources do not size their images in
            // their constructors, so their thumbnails get real dimensions only from this call.
            ThumbnailSize = WpfApplicationProperties.Singleton.LastImageRepoThumbnailSize;

            // Set the default image library
            SelectedLibrary = ImageLibraries[0];
        }

        #endregion constructors

        #region properties

        public ImagesViewModelBase SelectedLibrary
        {
            get => _selectedLibrary;
            set
            {
                _selectedLibrary = value;
                SignalPropertyChanged(nameof(SelectedLibrary));
            }
        }

        public ObservableCollection<ImagesViewModelBase> ImageLibraries { get; private set; }
        /// <summary>
        /// Must come before Select so that the callback is stored and the tool images are re-cloned
        /// from the current document.
        /// </summary>
        public void SelectionStarting(Action<IEnumerable<ISerializableImage>> selectionFinished)
        {
            _selectionFinished = selectionFinished;
            foreach (var imagesViewModel in ImageLibraries)
                imagesViewModel.SelectionStarting();

            IsSelecting = true;
        }

        public bool IsSelecting { get => _isSelecting; set { _isSelecting = value; SignalPropertyChanged(nameof(IsSelecting)); } }

        public IList SelectedItems { get; set; }

        /// <summary>
        /// The getter reads the first source, while the setter hands the same instance to every
        /// source, so all sources report errors and UI updates the same way.
        /// </summary>
        public IUserInteraction UserInteraction
        {
            get => ImageLibraries[0].UserInteraction;
            set
            {
                foreach (var imagesViewModel in ImageLibraries)
                    imagesViewModel.UserInteraction = value;
            }
        }
        /// <summary>
        /// Writing the size saves it to the application properties first, then resizes all
        /// thumbnails in each source.
        /// </summary>
        public ListViewThumbnailSize ThumbnailSize
        {
            get => WpfApplicationProperties.Singleton.LastImageRepoThumbnailSize;
            set
            {
                WpfApplicationProperties.Singleton.LastImageRepoThumbnailSize = value;
                foreach (var imagesViewModel in ImageLibraries)
                    imagesViewModel.ThumbnailSize = value;

                SignalPropertyChanged(nameof(ThumbnailSize));
            }
        }

        #endregion properties

        #region methods

        /// <summary>
        /// No source is told that selection finished, so pending tool-image edits stay in the clone
        /// and are dropped at the next SelectionStarting.
        /// </summary>
        public void CancelSelection() => IsSelecting = false;

        /// <summary>
        /// True as soon as any source has at least one selected image; for example, two library
        /// picks and no tool picks returns true.
        /// </summary>
        public bool CanSelect()
        {
            foreach (var imagesViewModel in ImageLibraries)
            {
                if (imagesViewModel.CanSelect)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// For example, with one tool image and two library images selected, the callback receives
        /// three images with the tool image first. The order follows ImageLibraries, then each
        /// source's selection order.
        /// </summary>
        public void Select()
        {
            List<ISerializableImage> selectedImages = new List<ISerializableImage>();
            foreach (var imagesViewModel in ImageLibraries)
            {
                selectedImages.AddRange(imagesViewModel.SelectedImageViewModels.Select(viewModel => viewModel.Image));
                imagesViewModel.SelectionFinished();
            }

            // A null callback is skipped, but every source has still finished its selection by
            // this point.
            _selectionFinished?.Invoke(selectedImages);
            IsSelecting = false;
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion methods

        #region event handlers

        private void SelectedImageViewModelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UserInteraction.RequestUIUpdate();
        }

        #endregion event handlers
    }
}
