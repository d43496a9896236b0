using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.PresentationView;
using Obtanix.ToolKitWpf.ToolDesigner.DragDrop;
using Obtanix.ToolKitWpf.ToolDesigner;
using System.Windows.Documents;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// A tool view control for displaying Pages.
    /// </summary>
    public class PageView : CanvasContainerView
    {
        private readonly IServiceProvider _serviceProvider;
        private PageViewModel _pageViewModel;
        private bool _waitingForPageChange = false;

        public PageView(WpfPresentationFactoryBase presentationFactory, IServiceProvider serviceProvider, IUserInteraction userInteraction)
            : base(presentationFactory, serviceProvider, userInteraction)
        {
            _serviceProvider = serviceProvider;
            DataContextChanged += PageView_DataContextChanged;
            // The font is set as an inherited text property so that child controls pick it up
            // unless they set their own.
            TextElement.SetFontFamily(this, new FontFamily("Segoe UI"));
            Background = SystemColors.ControlBrush;
            Focusable = true;
            FocusVisualStyle = null;
        }

        /// <summary>
        /// Release all resources. Will also release unmanaged and managed references held by this class instance.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // A page change that was started but not finished would leave the wait state on, so it
            // is stopped here.
            if (_waitingForPageChange)
            {
                UserInteraction.StopWaiting();
            }
            ClearPageViewModelListenersAndReferences();
            DataContextChanged -= PageView_DataContextChanged;
        }

        /// <summary>
        /// Calculates the image size based on all control locations.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var size = new Size();
            foreach (FrameworkElement element in Children.OfType<FrameworkElement>())
            {
                // A child with no Canvas.Top or Canvas.Left set returns NaN, which is treated as
                // 0.
                double childTop = System.Windows.Controls.Canvas.GetTop(element);
                double childLeft = System.Windows.Controls.Canvas.GetLeft(element);
                childTop = double.IsNaN(childTop) ? 0.0 : childTop;
                childLeft = double.IsNaN(childLeft) ? 0.0 : childLeft;
                element.Measure(constraint);

                // We cannot use the DataContext to determine control location the DataContext may be null (selection designers are a specific example).
                // Because the ControlDescriptor implements IControlLocation we can just check the tag
                if (element.Tag == null) // selection designers tags are null
                {
                    DragDropPlaceholder dropPlaceholder = (DragDropPlaceholder)element;
                    size.Width = Math.Max(size.Width, childLeft + dropPlaceholder.Width);
                    size.Height = Math.Max(size.Height, childTop + dropPlaceholder.Height);
                }
                else
                {
                    var childLocation = (IControlDescriptor)element.Tag;
                    // The extent is the furthest right and bottom edge, so a control at left 100
                    // with width 50 needs at least 150.
                    size.Width = Math.Max(size.Width, childLeft + childLocation.Size.Width);
                    size.Height = Math.Max(size.Height, childTop + childLocation.Size.Height);
                }
            }
            // Unfortunately, WPF is not uber-accurate in its measurements.
            // Add some buffer so that everything fits.
            size.Width += 10;
            size.Height += 10;

            // This marks the measure as invalid again, so a later layout pass measures once more.
            InvalidateMeasure();

            return size;
        }

        private void ClearPageViewModelListenersAndReferences()
        {
            if (_pageViewModel != null)
            {
                _pageViewModel.CurrentPageChanged -= _pageViewModel_CurrentPageChanged;
                _pageViewModel.CurrentPageChanging -= _pageViewModel_CurrentPageChanging;
                // The provider for the old Tag is removed and its factory disposed, so the old
                // page keeps no grid metadata.
                TypeDescriptor.RemoveProvider(TypeDescriptor.GetProvider(_pageViewModel.PagesViewModel), Tag);
                TypeDescriptorFactoryProvider.DisposeFactoryFor(_pageViewModel.PagesViewModel, FactoryCreationReason.Page);
            }
        }

        private void PageView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Listeners on the previous view model are removed before the new one is attached, so
            // no page events are handled twice.
            ClearPageViewModelListenersAndReferences();
            _pageViewModel = e.NewValue as PageViewModel;
            if (_pageViewModel != null)
            {
                _pageViewModel.CurrentPageChanged += _pageViewModel_CurrentPageChanged;
                _pageViewModel.CurrentPageChanging += _pageViewModel_CurrentPageChanging;
                // The current page is stored in Tag so that the type descriptor provider can be
                // attached to that page instance.
                Tag = _pageViewModel.CurrentPage;
                TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(_pageViewModel.PagesViewModel, _serviceProvider, FactoryCreationReason.Page), Tag);

                //Set the initial font size
                TextElement.SetFontSize(this, SerializableFontSize.DefaultFontSizeDIP(_pageViewModel.LayoutVersion));
            }
        }

        private void _pageViewModel_CurrentPageChanging()
        {
            // The flag records that a wait is pending, so Dispose can stop it if the change never
            // finishes.
            _waitingForPageChange = true;
            UserInteraction.Wait();
        }

        private void _pageViewModel_CurrentPageChanged(Page obj)
        {
            _waitingForPageChange = false;
            // The provider is moved from the old page to the new one, so the property grid
            // describes the current page.
            TypeDescriptor.RemoveProvider(TypeDescriptor.GetProvider(_pageViewModel.PagesViewModel), Tag);
            Tag = _pageViewModel.CurrentPage;
            TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(_pageViewModel.PagesViewModel, _serviceProvider, FactoryCreationReason.Page), Tag);

            //Hack to get around the fact that the property panel doesn't get painted correctly sometimes.
            Dispatcher.BeginInvoke(new Action(() => UserInteraction.StopWaiting()), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }
    }
}
