/*
 * A WPF window base that binds the standard caption commands (close, maximize, minimize, restore,
 * system menu) to its own handlers, keeps its ribbon-minimized flag in step with the shared
 * application properties in both directions, and shows or hides a loading adorner over the
 * template's "InnerBorder". It also closes open FocusedPopup instances when the user clicks
 * elsewhere or the window is resized or moved. For a click, open popups are queued on preview
 * mouse down and closed on preview mouse up, and a list field carries them between the two events.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Forms;
using System.Windows.Interop;
using Obtanix.ToolKit;
using Obtanix.ToolKitWpf.Utility;
using System.Windows.Documents;
using Obtanix.ToolKitWpf.ToolDesigner.Adorners;
using Obtanix.ToolKitWpf.Controls;
using System.Linq;
using Obtanix.ToolKitWpf.Ribbon;

namespace Obtanix.ToolKitWpf
{
    public class CustomWindow : Window
    {
        #region Dependency Properties
        /// <summary>
        /// OnIsRibbonMinimizedChanged pushes each change into WpfApplicationProperties, and the
        /// constructor and AppProperties_PropertyChanged copy values back. The round trip ends
        /// because a dependency property only calls its change callback when the value actually
        /// changes.
        /// </summary>
        public static readonly DependencyProperty IsToolBarMinimizedProperty = DependencyProperty.Register("IsRibbonMinimized", typeof(bool), typeof(CustomWindow), new PropertyMetadata(false, OnIsRibbonMinimizedChanged));
        /// <summary>
        /// Each change calls ShowHideLoadingAdorner on the owning window, which adds or removes the
        /// adorner.
        /// </summary>
        public static readonly DependencyProperty IsLoadingAdornerShowingProperty = DependencyProperty.Register("IsLoadingAdornerShowing", typeof(bool), typeof(CustomWindow), new PropertyMetadata(false, OnIsLoadingAdornerShowing));
        #endregion

        #region Properties

        public bool IsRibbonMinimized
        {
            get => (bool)GetValue(IsToolBarMinimizedProperty);
            set => SetValue(IsToolBarMinimizedProperty, value);
        }

        private static void OnIsRibbonMinimizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WpfApplicationProperties.Singleton.IsRibbonMinimized = (bool)e.NewValue;
        }

        public bool IsLoadingAdornerShowing
        {
            get => (bool)GetValue(IsLoadingAdornerShowingProperty);
            set => SetValue(IsLoadingAdornerShowingProperty, value);
        }

        private static void OnIsLoadingAdornerShowing(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var customWindow = d as CustomWindow;
            customWindow?.ShowHideLoadingAdorner();
        }

        private void ShowHideLoadingAdorner()
        {
            // First throws when no Border named "InnerBorder" is in the visual tree, so the
            // template must supply one before this property changes.
            var innerBorder = this.FindVisualChildren<System.Windows.Controls.Border>(true).First((border) => border.Name.Equals("InnerBorder"));

            if(IsLoadingAdornerShowing)
            {
                // A new adorner is made on each show and kept in the field, so the hide branch
                // removes that same instance from the layer.
                _loadingAdorner = new LoadingAdorner(innerBorder);

                var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(innerBorder);
                layer.Add(_loadingAdorner);
                return;
            }

            var layer2 = System.Windows.Documents.AdornerLayer.GetAdornerLayer(innerBorder);
            layer2.Remove(_loadingAdorner);
        }
        #endregion

        #region Commands
        private void ShowSystemMenuCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var hTarget = PresentationSource.FromVisual(this);
            // Control.MousePosition is in physical screen pixels, and ShowSystemMenu takes
            // device-independent units. At 144 DPI (scale 1.5), a cursor at (300,150) becomes
            // (200,100).
            var pt = GetMousePosition();
            var wpfPoint = hTarget.CompositionTarget.TransformFromDevice.Transform(pt);
            SystemCommands.ShowSystemMenu(this, wpfPoint);
        }

        private Point GetMousePosition()
        {
            var pos = Control.MousePosition; // Gets the position of the mouse

            return new Point(pos.X, pos.Y);
        }

        private void OnCanAlways(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Maximize and restore both use this check, so both are disabled unless the window can be
        /// resized. Minimize is also allowed under CanMinimize.
        /// </summary>
        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip);
        }

        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ResizeMode != ResizeMode.NoResize;
        }

        #endregion

        #region Methods

        private void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        /// <summary>
        /// Unsubscribing stops the application-wide singleton from keeping this closed window
        /// reachable and from setting its property after close.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            ApplicationProperties.Singleton.PropertyChanged -= AppProperties_PropertyChanged;
            CommandBindings.Clear();
            base.OnClosed(e);
        }

        private void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }
        private void OnRestoreWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        #endregion

        #region Constructor
        public CustomWindow() : base()
        {
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, OnCanResizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow, OnCanResizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.ShowSystemMenuCommand, ShowSystemMenuCommand, OnCanAlways));

            IsRibbonMinimized = WpfApplicationProperties.Singleton.IsRibbonMinimized;
            ApplicationProperties.Singleton.PropertyChanged += AppProperties_PropertyChanged;
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // The queue is emptied on every press, so the matching mouse up closes only popups
            // that were open at this press.
            _popupsToClose.Clear();
            base.OnPreviewMouseDown(e);
            // A press on a split button at once closes every FocusedPopup whose nearest common
            // visual ancestor with the button is not the button itself. Popups inside the button
            // stay open, and the queue stays empty, so the mouse up closes nothing. Any other
            // press queues every open popup.
            if(e.Source is CustomRibbonSplitButton)
            {
                if(e.Source is DependencyObject)
                {
                    var visualChildren = this.FindVisualChildren<FocusedPopup>(true);
                    foreach(var popup in visualChildren)
                    {
                        var commonAncestor = popup.FindCommonVisualAncestor((DependencyObject)e.Source);
                        if(commonAncestor != e.Source)
                            popup.IsOpen = false;
                    }
                }
            }
            else
                QuePopupsToClose();
        }
        /// <summary>
        /// Closing waits for the button release. The queue was filled in the preview of the press,
        /// before the target handled it, so popups opened after the press began are not in it.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            ClosePopups();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            QuePopupsToClose();
            ClosePopups();
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            QuePopupsToClose();
            ClosePopups();
        }

        /// <summary>
        /// Adds every open FocusedPopup in the window's visual tree. ClosePopups leaves the list as
        /// it is, so it is only reset at the next preview mouse down.
        /// </summary>
        private void QuePopupsToClose()
        {
            var popups = this.FindVisualChildren<FocusedPopup>(true);
            foreach (var popup in popups)
            {
                if(popup.IsOpen)
                    _popupsToClose.Add(popup);
            }
        }

        private void ClosePopups()
        {
            foreach(var popup in _popupsToClose)
            {
                popup.IsOpen = false;
            }
        }

        /// <summary>
        /// Only the ribbon-minimized property is copied; other changes on the shared singleton are
        /// ignored.
        /// </summary>
        private void AppProperties_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName.Equals(WpfApplicationProperties.IsRibbonMinimizedName))
                IsRibbonMinimized = WpfApplicationProperties.Singleton.IsRibbonMinimized;
        }

        #endregion

        #region Fields
        private LoadingAdorner _loadingAdorner;
        private List<FocusedPopup> _popupsToClose = new List<FocusedPopup>();
        #endregion
    }
}
