/*
 * Hosts the open tool's page view inside a scroll viewer and rebuilds it whenever the main view
 * model's ToolOpen property changes. The constructor hooks DataContextChanged so the window
 * follows PropertyChanged of whichever view model is set, and Initialize supplies the presentation
 * factory lookup and user interaction that the rebuild needs. Opening a tool builds a page view
 * through the factory for the quick or custom tool type, fades it in, adds paging and move/resize
 * key bindings and focuses it. Closing disposes the current page view and the factory's component
 * state. Find and Replace command handlers delegate to the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SciChart.Wpf.UI.Transitionz;
using Obtanix.ToolKit;
using Obtanix.ToolKitWpf.Commands;
using Obtanix.ToolKitWpf.Controls;
using Obtanix.ToolKitWpf.Ribbon;
using Obtanix.ToolKitWpf.Tool;
using Obtanix.ToolKitWpf.ToolDesigner;
using Obtanix.ToolKitWpf.ViewModels;
using Obtanix.Utility;

namespace Obtanix.ToolKitWpf.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : CustomWindow
    {
        /// <summary>
        /// Maps a tool type to the factory that builds and tears down its page view; set by
        /// Initialize and invoked on every ToolOpen change.
        /// </summary>
        private Func<ToolType, WpfPresentationFactoryBase> _getPresentationFactory;
        private IUserInteraction _userInteraction;

        public MainView()
        {
            InitializeComponent();

            // Lets the window move its PropertyChanged subscription from the old view model to the
            // new one each time DataContext is replaced.
            DataContextChanged += MainView_DataContextChanged;
            _pageViewScrollViewer.MouseDown += _pageViewScrollViewer_MouseDown;
        }

        /// <summary>
        /// Must be called before the view model raises ToolOpen, since DataContextPropertyChanged
        /// invokes the factory lookup without checking it.
        /// </summary>
        public void Initialize(Func<ToolType, WpfPresentationFactoryBase> getPresentationFactory, IUserInteraction userInteraction)
        {
            _getPresentationFactory = getPresentationFactory;
            _userInteraction = userInteraction;
        }

        private void MainView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Both old and new values are cast to INotifyPropertyChanged, so any non-null
            // DataContext must implement it or the cast throws; unsubscribing the old one stops a
            // replaced view model from still driving this window.
            if (e.OldValue != null)
            {
                ((INotifyPropertyChanged)e.OldValue).PropertyChanged -= DataContextPropertyChanged;
            }
            if (e.NewValue == null)
            {
                return;
            }
            ((INotifyPropertyChanged)e.NewValue).PropertyChanged += DataContextPropertyChanged;
        }

        /// <summary>
        /// The page view content for the main view
        /// This will be null by default when no tool is open
        /// </summary>
        public Panel PageView => (Panel)_pageViewScrollViewer.Content;

        /// <summary>
        /// Null when DataContext is not a MainViewModel, which the CanExecute handlers check for.
        /// </summary>
        private MainViewModel ViewModel => DataContext as MainViewModel;

        /// <summary>
        /// Selects which presentation factory the lookup returns: Quick when the view model reports
        /// a quick tool open, Custom otherwise.
        /// </summary>
        public enum ToolType
        {
            Custom,
            Quick
        }

        private void Ribbon_Loaded(object sender, RoutedEventArgs e)
        {
            // Takes the ribbon's first visual child; if it is not a Grid, nothing is changed.
            var grid = VisualTreeHelper.GetChild((DependencyObject)sender, 0) as Grid;
            if (grid != null)
            {
                // Hide row 0
                grid.RowDefinitions[0].Height = new GridLength(0);
            }
        }

        private void DataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainViewModel.ToolOpen))
            {
                // The factory is chosen before the open/closed branch so building and tearing down
                // both use the one for the current tool type.
                var presentationFactory = _getPresentationFactory(ViewModel.IsQuickToolOpen ? ToolType.Quick : ToolType.Custom);

                if (!ViewModel.ToolOpen)
                {
                    // clean up the existing page view explicitly since it needs to unsubscribe to IO view model properties
                    if (_pageViewScrollViewer != null && _pageViewScrollViewer.Content != null)
                    {
                        ((IDisposable)_pageViewScrollViewer.Content).Dispose();
                    }

                    // Tears down the factory's component state for the tool type that was just
                    // closed.
                    presentationFactory.DestroyComponentState();

                    return;
                }

                var view = presentationFactory.BuildPageView(ViewModel, _userInteraction);
                // Fades the new view from fully transparent to opaque over a duration of 500
                // whenever its visibility changes.
                var opacityParams = new OpacityParams
                {
                    From = 0,
                    To = 1,
                    Duration = 500,
                    TransitionOn = TransitionOn.Visibility
                };
                Transitionz.SetOpacity(view, opacityParams);
                // Bindings are attached before the view becomes the scroll viewer's content, so
                // the shortcuts work as soon as it is shown.
                AddInputBindings(view);
                _pageViewScrollViewer.Content = view;

                // Set page view focus after the page view is populated
                Keyboard.Focus(view);
            }
        }

        /// <summary>
        /// PageUp and PageDown fire the previous and next page commands while focus is within the
        /// page view; the move/resize bindings are appended from the shared list.
        /// </summary>
        private void AddInputBindings(FrameworkElement content)
        {
            // Add tool keyboard shortcuts for page navigation
            content.InputBindings.Add(new InputBinding(PageNavCommandsAdapter.PreviousPage, new KeyGesture(Key.PageUp)));
            content.InputBindings.Add(new InputBinding(PageNavCommandsAdapter.NextPage, new KeyGesture(Key.PageDown)));

            // Add tool keyboard shortcut bindings for resize/move operations
            content.InputBindings.AddRange(MoveResize.MoveResizeInputBindings);
        }

        private void Find_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // False when no MainViewModel is set, which keeps Find_Executed from being reached
            // without a view model.
            e.CanExecute = ViewModel != null && ViewModel.CanSearch();
        }

        private void Find_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.Search();
        }

        private void Replace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Same guard as Find: no MainViewModel means the command stays disabled.
            e.CanExecute = ViewModel != null && ViewModel.CanReplace();
        }

        private void Replace_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.Replace();
        }

        /// <summary>
        /// Clicking in the scroll viewer returns keyboard focus to the page view so its key
        /// bindings keep working; nothing happens while no tool is open.
        /// </summary>
        private void _pageViewScrollViewer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (PageView != null)
            {
                Keyboard.Focus(PageView);
            }
        }
    }
}
