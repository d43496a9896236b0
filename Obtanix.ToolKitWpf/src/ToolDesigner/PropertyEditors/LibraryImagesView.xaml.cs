/*
 * Code-behind for a list of shared-library images. It copies the ListView's selection into the
 * view model's SelectedImageViewModels in one direction only. It focuses the list on mouse down.
 * It clears the previous view model's selection when the DataContext changes. Changes made to the
 * collection from the view model side are not pushed back into the list. ImageListStyle lets the
 * host supply a style for the list and defaults to null.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Interaction logic for LibraryImagesView.xaml
    /// </summary>
    public partial class LibraryImagesView
    {
        #region data

        public static readonly DependencyProperty ImageListStyleProperty = DependencyProperty.Register("ImageListStyle", typeof(Style), typeof(LibraryImagesView), new PropertyMetadata(null));

        #endregion data

        #region constructors

        public LibraryImagesView()
        {
            InitializeComponent();
        }

        #endregion constructors

        #region dependency properties

        public Style ImageListStyle { get { return (Style)GetValue(ImageListStyleProperty); } set { SetValue(ImageListStyleProperty, value); } }

        #endregion dependency properties

        #region event handlers

        /// <summary>
        /// Giving the list focus on a click lets it handle keyboard input afterwards.
        /// </summary>
        private void ListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ((ListView)sender).Focus();
        }

        private void LibraryImageView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Clearing the previous source's selection when the list switches away means that
            // library adds nothing to a later Select.
            var imagesViewModel = e.OldValue as ImagesViewModelBase;
            if (imagesViewModel != null)
            {
                imagesViewModel.SelectedImageViewModels.Clear();
            }
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var imagesViewModel = DataContext as ImagesViewModelBase;
            if (imagesViewModel != null)
            {
                // Every item is cast to ImageViewModel. The Contains check keeps a view model from
                // appearing twice in the selection.
                foreach (ImageViewModel newItem in e.AddedItems ?? new object[0])
                {
                    if (!imagesViewModel.SelectedImageViewModels.Contains(newItem))
                        imagesViewModel.SelectedImageViewModels.Add(newItem);
                }

                foreach (ImageViewModel oldItem in e.RemovedItems ?? new object[0])
                {
                    // Removing an item that is not in the collection has no effect.
                    imagesViewModel.SelectedImageViewModels.Remove(oldItem);
                }
            }
        }

        #endregion event handlers
    }
}
