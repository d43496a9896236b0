/*
 * Edits the tool document's own images on a clone, so that changes reach the document only when a
 * selection finishes. Each session starts by cloning ToolDocument.ImageRepository and rebuilding
 * the image view models from it. Adding, removing and renaming images all act on the clone.
 * SelectionFinished replaces the document's images with the clone. A cancelled session leaves the
 * document untouched, and its clone is replaced at the next SelectionStarting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class ToolImagesViewModel : ImagesViewModelBase
    {
        #region data

        /// <summary>
        /// The working copy that all edits apply to until SelectionFinished commits it.
        /// </summary>
        private ImageRepository _clonedImageRepository;
        #endregion data

        #region constructors

        public ToolImagesViewModel(ListViewThumbnailSize thumbnailSize)
            : base(thumbnailSize)
        {
            // The first clone is made here, so the list is filled before any session starts.
            SynchronizeClonedImageRepository();
        }

        #endregion constructors

        #region methods

        public override void SelectionStarting()
        {
            SynchronizeClonedImageRepository();
        }

        public override void SelectionFinished()
        {
            ToolDocument.ImageRepository.ReplaceImagesWith(_clonedImageRepository);
        }

        private void SynchronizeClonedImageRepository()
        {
            _clonedImageRepository = ToolDocument.ImageRepository.Clone();
            // Old view models are dropped so the list shows exactly the fresh clone's images.
            ImageViewModels.Clear();
            _clonedImageRepository.ForEach(clonedImage =>
            {
                AddImageViewModel(clonedImage);
            });
        }

        private void AddImageViewModel(ISerializableImage image, bool selectImage = false)
        {
            var viewModel = new ImageViewModel(image, ValidateAndCommitRename);
            // The view model is sized before it is added, so it never appears in the list without
            // thumbnail dimensions.
            SetThumbnailSize(viewModel);
            ImageViewModels.Add(viewModel);

            if (selectImage)
                SelectedImageViewModels.Add(viewModel);
        }

        public void AddImage()
        {
            // A null result stands for nothing chosen and returns before the current selection is
            // cleared.
            var addedImages = UserInteraction.OpenImageFiles();
            if (addedImages == null)
                return;

            // unselect any currently selected images
            SelectedImageViewModels.Clear();

            // clone the image and add it to the list
            foreach (var image in addedImages)
                AddImageViewModel(_clonedImageRepository.Add(image), true);

            UserInteraction.RequestUIUpdate();
        }

        public bool IsAnyImageSelected()
        {
            return SelectedImageViewModels.Count > 0;
        }

        public void RemoveImage()
        {
            // Iterates over a snapshot, because removing an item from ImageViewModels can deselect
            // it in the list. The list's handler then removes it from SelectedImageViewModels
            // while this loop is still running.
            foreach (var imageViewModel in SelectedImageViewModels.ToArray())
            {
                // Images are removed from the clone by their current name.
                _clonedImageRepository.Remove(imageViewModel.Name);
                ImageViewModels.Remove(imageViewModel);
            }

            // unselect everything
            SelectedImageViewModels.Clear();
        }

        public bool CanRenameImage()
        {
            // Exactly one selected image is required, because RenameImage edits only the first
            // entry.
            return SelectedImageViewModels.Count == 1;
        }

        public void RenameImage()
        {
            // Expects CanRenameImage to be true. With nothing selected, the index throws
            // ArgumentOutOfRangeException.
            SelectedImageViewModels[0].IsImageRenaming = true;       
        }      

        private bool ValidateAndCommitRename(string oldName, string newName)
        {
            // The duplicate-name check runs before the blank check. Either failure shows an error
            // and returns false, so ImageViewModel keeps the old name.
            if (_clonedImageRepository.Contains(newName))
            {
                UserInteraction.DisplayError(string.Empty,"There is already another image with the name " + newName);
                return false;
            }

            if (string.IsNullOrWhiteSpace(newName))
            {
                UserInteraction.DisplayError(string.Empty, " Image name can not be empty.");
                return false;
            }          

            return true;
        }

        public override string ToString()
        {
            // Becomes the Name shown for this source in the panel's list of libraries.
            return @"Tool Images";
        }
        #endregion methods
    }
}
