/*
 * Converts in both directions between a page and its view model in a page container tree. Convert
 * expects the page in values[0] and the root view model collection in values[1], and yields null
 * when either is missing or has the wrong type. It then searches the whole tree recursively for
 * the matching view model. ConvertBack returns the view model's container as the single bound
 * value, except for folder descriptors, which give null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public class PageContainerViewModelToPageContainerConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Page page = values[0] as Page;
            if (page == null)
                return null;

            var viewModels = values[1] as ObservableCollection<PageContainerViewModel>;
            if (viewModels == null)
                return null;

            return FindViewModelFor(page, viewModels);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            PageContainerViewModel viewModel = value as PageContainerViewModel;
            // Folders are not offered as a selectable page container, so they convert back to
            // null.
            if (viewModel != null && !(viewModel.PageContainer is PageFolderDescriptor))
                return new object[] { viewModel.PageContainer };

            return null;
        }

        /// <summary>
        /// Depth-first pre-order: each view model is checked before its children, and a node's
        /// later siblings only after its whole subtree, so for roots A (child A1) and B the order
        /// is A, A1, B, and the first match wins.
        /// </summary>
        public PageContainerViewModel FindViewModelFor(IPageContainer page, IEnumerable<PageContainerViewModel> pageContainerViewModels)
        {
            foreach (PageContainerViewModel viewModel in pageContainerViewModels)
            {
                if (viewModel.PageContainer == page)
                    return viewModel;

                PageContainerViewModel foundchild = FindViewModelFor(page, viewModel.Children);
                if (foundchild != null)
                    return foundchild;
            }

            return null;
        }
    }
}
