/*
 * Wraps one serializable image for display in a list, adding a lazily converted WPF image,
 * thumbnail dimensions and in-place renaming. To rename, the view sets IsImageRenaming. When
 * editing ends, RenameImageFinished records whether the edit is to be committed. The bound Name
 * assignment that follows either asks the rename delegate or is skipped. RenameImageFinished has
 * to run before that Name assignment for a cancel to take effect.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Media;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKitWpf.Converters;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class ImageViewModel : INotifyPropertyChanged
    {
        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion events

        #region data

        private bool _isImageRenaming;
        private int _thumbnailWidth;
        private int _thumbnailHeigth;
        /// <summary>
        /// Receives the old and new name and returns whether the rename may go ahead; it is null
        /// when the single-argument constructor is used.
        /// </summary>
        private readonly Func<string, string, bool> _validateAndCommitRenameDelegate;
        /// <summary>
        /// One-shot flag: it suppresses only the next Name assignment and is reset by that
        /// assignment.
        /// </summary>
        private bool _isRenameCanceled;
        private ImageSource _wpfImage;
        #endregion data

        #region constructors

        public ImageViewModel(ISerializableImage image)
        {
            Image = image;
        }

        public ImageViewModel(ISerializableImage image, Func<string, string, bool> validateAndCommitRenameDelegate)
            : this(image)
        {
            _validateAndCommitRenameDelegate = validateAndCommitRenameDelegate;
        }

        #endregion constructors

        #region properties

        public ISerializableImage Image { get; }
        /// <summary>
        /// Conversion happens on the first read and the result is cached; later reads return the
        /// same ImageSource.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                if(_wpfImage == null)
                {
                    var imageSourceConverter = new SerializableImageToImageSourceConverter();
                    _wpfImage = (ImageSource)imageSourceConverter.Convert(Image, typeof(ImageSource), null, CultureInfo.InvariantCulture);
                }

                return _wpfImage;
            }
        }
        public string Name
        {
            get => Image.Name;
            set
            {
                if (!_isRenameCanceled)
                {
                    // The result is a nullable bool and is null when there is no delegate. Only an
                    // explicit true changes the name, so images without a delegate can never be
                    // renamed.
                    var renameAllowed = _validateAndCommitRenameDelegate?.Invoke(Image.Name, value);
                    if (renameAllowed == true)
                        Image.Name = value;
                }

                _isRenameCanceled = false;
                // This is raised even when the rename is rejected or cancelled, so the bound
                // editor re-reads and shows the name that was actually kept.
                SignalPropertyChanged(nameof(Name));
            }
        }

        public int ThumbnailWidth
        {
            get => _thumbnailWidth;
            set
            {
                _thumbnailWidth = value;
                SignalPropertyChanged(nameof(ThumbnailWidth));
                // Also signals Image so that bindings on the image itself refresh at the new size.
                SignalPropertyChanged(nameof(Image));
            }
        }

        public int ThumbnailHeight
        {
            get => _thumbnailHeigth;
            set
            {
                _thumbnailHeigth = value;
                SignalPropertyChanged(nameof(ThumbnailHeight));
                SignalPropertyChanged(nameof(Image));
            }
        }

        public bool IsImageRenaming { get => _isImageRenaming; set { _isImageRenaming = value; SignalPropertyChanged(nameof(IsImageRenaming)); } }

        #endregion properties

        #region methods

        /// <summary>
        /// The negation of commitRename is stored in _isRenameCanceled, and the next Name assignment
        /// is skipped when commitRename is false.
        /// </summary>
        public void RenameImageFinished(object commitRename)
        {
            // The argument must be a boxed bool. Another type throws InvalidCastException, and
            // null throws NullReferenceException.
            _isRenameCanceled = !(bool)commitRename;

            IsImageRenaming = false;
        }

        protected void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion methods
    }
}
