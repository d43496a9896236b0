/*
 * Code-behind for the tool-image list, keeping the ListView selection and the view model's
 * SelectedImageViewModels in step in both directions. User selection changes are added to or
 * removed from the collection. Collection adds, removes and resets made by the view model are
 * copied into the list's SelectedItems. Contains checks on both sides stop the two handlers from
 * adding an item twice when one handler's change triggers the other. A DataContext change clears
 * the old view model's selection and moves the subscription to the new view model.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Interaction logic for ToolImagesView.xaml
    /// </summary>
    public partial class ToolImagesView
    {
        #region data

        public static readonly DependencyProperty ImageListStyleProperty = DependencyProperty.Register("ImageListStyle", typeof(Style), typeof(ToolImagesView), new PropertyMetadata(null));
        #endregion data

        #region constructors

        public ToolImagesView()
        {
            InitializeComponent();
        }

        #endregion constructors

        #region dependency properties

        public Style ImageListStyle { get { return (Style)GetValue(ImageListStyleProperty); } set { SetValue(ImageListStyleProperty, value); } }

        #endregion dependency properties

        #region event handlers

        private void ToolImagesView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var imagesViewModel = e.OldValue as ImagesViewModelBase;
            if (imagesViewModel != null)
            {
                // Clear runs while this view is still subscribed, so the resulting Reset also
                // empties the list's selection before the handler is detached.
                imagesViewModel.SelectedImageViewModels.Clear();
                imagesViewModel.SelectedImageViewModels.CollectionChanged -= SelectedImageViewModels_CollectionChanged;
            }

            imagesViewModel = e.NewValue as ImagesViewModelBase;
            if (imagesViewModel != null)
                imagesViewModel.SelectedImageViewModels.CollectionChanged += SelectedImageViewModels_CollectionChanged;
        }

        private void SelectedImageViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Clear of the collection, from AddImage or RemoveImage, arrives as Reset and wipes
            // the list selection.
            if (e.Action == NotifyCollectionChangedAction.Reset)
                _imagesListView.SelectedItems.Clear();

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // For example, when AddImage selects a new image, the list selects it here. The
                // list's SelectionChanged then finds the image already in the collection and adds
                // nothing.
                foreach (var item in e.NewItems ?? new object[0])
                {
                    if (!_imagesListView.SelectedItems.Contains(item))
                        _imagesListView.SelectedItems.Add(item);
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems ?? new object[0])
                {
                    _imagesListView.SelectedItems.Remove(item);
                }
            }
        }

        void ListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ((ListView)sender).Focus();
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var imagesViewModel = DataContext as ImagesViewModelBase;
            if (imagesViewModel != null)
            {
                // Every item is cast to ImageViewModel, and the Contains check avoids a duplicate
                // when this change was itself caused by the collection handler.
                foreach (ImageViewModel newItem in e.AddedItems ?? new object[0])
                {
                    if (!imagesViewModel.SelectedImageViewModels.Contains(newItem))
                        imagesViewModel.SelectedImageViewModels.Add(newItem);
                }

                foreach (ImageViewModel oldItem in e.RemovedItems ?? new object[0])
                {
                    imagesViewModel.SelectedImageViewModels.Remove(oldItem);
                }
            }
        }

        #endregion event handlers
    }
}
