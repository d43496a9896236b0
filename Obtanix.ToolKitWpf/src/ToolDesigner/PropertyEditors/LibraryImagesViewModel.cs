/*
 * Exposes a shared ImageLibrary's images for picking: each image is wrapped without a rename
 * delegate, so renames never apply; both session hooks do nothing; the library name is shown.
 */
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class LibraryImagesViewModel : ImagesViewModelBase
    {
        #region data

        private ImageLibrary _library;

        #endregion data

        #region constructor

        public LibraryImagesViewModel(ImageLibrary library, ListViewThumbnailSize thumbnailSize) :  base(thumbnailSize)
        {
            _library = library;
            // Thumbnail sizes are not set here; the panel's ThumbnailSize assignment applies them
            // later.
            foreach (var image in _library.Images)
            {
                ImageViewModels.Add(new ImageViewModel(image));
            }
        }

        #endregion constructor

        #region properties
        public override void SelectionStarting()
        {
        }
        public override void SelectionFinished()
        {
        }

        public override string ToString()
        {
            return _library.Name;
        }
        #endregion properties
    }
}
