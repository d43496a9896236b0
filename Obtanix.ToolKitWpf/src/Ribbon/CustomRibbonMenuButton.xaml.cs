#region using

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;
using System.Windows.Media;

#endregion

namespace Obtanix.ToolKitWpf.Ribbon
{
    /// <summary>
    /// Interaction logic for CustomRibbonMenuButton.xaml
    /// </summary>
    public partial class CustomRibbonMenuButton : UserControl
    {
        #region Constructor

        /// <summary>
        /// All drop-down behavior lives in the XAML bindings plus the handlers below; the toggle
        /// button's IsChecked is two-way bound to the popup's IsOpen, so either one drives the
        /// other.
        /// </summary>
        public CustomRibbonMenuButton()
        {
            InitializeComponent();
        }

        #endregion

        #region RibbonDropDownOpened

        /// <summary>
        /// Event that is raised when the drop down is opened (i.e. when the ribbon group
        /// is clicked to show the drop down panel).
        /// </summary>
        public static readonly RoutedEvent DropDownOpenedEvent = EventManager.RegisterRoutedEvent("DropDownOpened",
                                                                 RoutingStrategy.Bubble,
                                                                 typeof(RoutedEventHandler),
                                                                 typeof(CustomRibbonMenuButton));

        public event RoutedEventHandler DropDownOpened
        {
            add
            {
                AddHandler(DropDownOpenedEvent, value);
            }
            remove
            {
                RemoveHandler(DropDownOpenedEvent, value);
            }
        }

        /// <summary>
        /// Raised from the popup's Opened handler, after the popup is shown, and bubbles so a
        /// containing ribbon group or window can refill ItemsSource on demand.
        /// </summary>
        private void RaiseDropDownOpenedEvent()
        {
            var newEventArgs = new RoutedEventArgs(CustomRibbonMenuButton.DropDownOpenedEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion

        /// <summary>
        /// Identifies a custom dependency property which stores a string representing the label to be
        /// displayed at the bottom of the ribbon menu button.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(CustomRibbonMenuButton));

        /// <summary>
        /// Gets or sets the label to be dispayed at the bottom of the ribbon menu button.
        /// </summary>
        public string Label
        {
            get
            {
                return (string)GetValue(LabelProperty);
            }
            set
            {
                SetValue(LabelProperty, value);
            }
        }

        /// <summary>
        /// Identifies a custom dependency property which stores a reference to the ribbon button style used by this control.
        /// This property must be set or else the control will not have a default style.
        /// </summary>
        public static readonly DependencyProperty RibbonButtonStyleProperty = DependencyProperty.Register("RibbonButtonStyle", typeof(Style), typeof(CustomRibbonMenuButton));

        /// <summary>
        /// Gets or sets the ribbon button style that is used for this menu button.
        /// </summary>
        public Style RibbonButtonStyle
        {
            get
            {
                return (Style)GetValue(RibbonButtonStyleProperty);
            }
            set
            {
                SetValue(RibbonButtonStyleProperty, value);
            }
        }

        /// <summary>
        /// Identifies a custom dependency property which stores the large image source that will be displayed in the middle of the ribbon button
        /// for this ribbon menu button.
        /// </summary>
        public static readonly DependencyProperty LargeImageSourceProperty = DependencyProperty.Register("LargeImageSource", typeof(ImageSource), typeof(CustomRibbonMenuButton));

        /// <summary>
        /// Gets or sets the large image source that will be displayed in the middle of the ribbon button, for this ribbon menu button.
        /// </summary>
        public ImageSource LargeImageSource
        {
            get
            {
                return (ImageSource)GetValue(LargeImageSourceProperty);
            }
            set
            {
                SetValue(LargeImageSourceProperty, value);
            }
        }

        /// <summary>
        /// Identifies a custom dependency property which stores a reference to the collection which will be used to populate the drop down with the menu items that comprise the
        /// content of the ribbon button.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(CustomRibbonMenuButton));

        /// <summary>
        /// Gets or sets a reference to the collection which will be used to populate the drop down with the menu items that comprise the content of the ribbon menu button.
        /// </summary>
        public System.Collections.IEnumerable ItemsSource
        {
            get
            {
                return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Identifies a custom dependency property which stores a reference to the data template which will be used to define the user interface that will be used to 
        /// display the items in the items source.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(CustomRibbonMenuButton));

        /// <summary>
        /// Gets or sets a reference to the data template which will be used to define the user interface that wll be used to display the items in the items source.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ItemTemplateProperty);
            }
            set
            {
                SetValue(ItemTemplateProperty, value);
            }
        }

        /// <summary>
        /// Identifies a custom dependency property which stores the KeyTip associated with this element. This property is optional.
        /// A Ribbon KeyTip is the UI that appears over a specific element when a user hits the Alt key.
        /// In order to activate a specific ribbon element the user needs to first hit the Alt key and then hit the letter(s) that is
        /// displayed in the associated KeyTip. If not specifically set then the KeyTip will default to the first letter of the Content
        /// property of the button's label.
        /// </summary>
        public static readonly DependencyProperty KeyTipProperty = DependencyProperty.Register("KeyTip", typeof(string), typeof(CustomRibbonMenuButton));

        /// <summary>
        /// Gets or sets the KeyTip associated with this element. This property is optional.
        /// A Ribbon KeyTip is the UI that appears over a specific element when a user hits the Alt key.
        /// In order to activate a specific ribbon element the user needs to first hit the Alt key and then hit the letter(s) that is
        /// displayed in the associated KeyTip. If not specifically set then the KeyTip will default to the first letter of the Content
        /// property of the button's label.
        /// </summary>
        public string KeyTip
        {
            get
            {
                return (string)this.GetValue(KeyTipProperty);
            }
            set
            {
                SetValue(KeyTipProperty, value);
            }
        }

        /// <summary>
        /// Identifies a custom dependency property which stores the Boolean value indicating if this ribbon button is
        /// a regular ribbon button or a release 2010 ribbon button which is displayed in a tool bar (true.) By default this is false.
        /// </summary>
        public static readonly DependencyProperty IsToolBarButtonProperty = DependencyProperty.Register("IsToolBarButton", typeof(Boolean), typeof(CustomRibbonMenuButton), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets the Boolean value indicating if this ribbon button is
        /// a regular ribbon button or a release 2010 ribbon button which is displayed in a tool bar (true.) By default this is false.
        /// </summary>
        public bool IsToolBarButton
        {
            get
            {
                return (Boolean)GetValue(IsToolBarButtonProperty);
            }
            set
            {
                SetValue(IsToolBarButtonProperty, value);
            }
        }

        /// <summary>
        /// Identifies a custom dependency property which stores the object that the popup will use as the PlacementTarget property for the popup instance.
        /// This property can bind, at the user level, to any element which will be defined as the target for the popup of this control.
        /// This is useful for the release 2010 ribbon menu buttons where the popup may need to be displayed below the button even though the button is located
        /// in a menu which only allows for popups perpendicular to the tab holding this button.
        /// </summary>
        public static readonly DependencyProperty PopupActionElementProperty = DependencyProperty.Register("PopupActionElement", typeof(object), typeof(CustomRibbonMenuButton));


        /// <summary>
        /// Gets or sets the object that the popup will use as the PlacementTarget property for the popup instance.
        /// This property can bind, at the user level, to any element which will be defined as the target for the popup of this control.
        /// This is useful for the release 2010 ribbon menu buttons where the popup may need to be displayed below the button even though the button is located
        /// in a menu which only allows for popups perpendicular to the tab holding this button.
        /// </summary>
        public object PopupActionElement
        {
            get
            {
                return GetValue(PopupActionElementProperty);
            }
            set
            {
                SetValue(PopupActionElementProperty, value);
            }
        }

        #region Tooltips

        /// <summary>
        /// Identifies a custom dependency property which stores the string which will be displayed in the tooltip above the ToolTipDescription.
        /// </summary>
        public static readonly DependencyProperty ToolTipTitleProperty = DependencyProperty.Register("ToolTipTitle",
                                                                        typeof(string),
                                                                        typeof(CustomRibbonMenuButton),
                                                                        new PropertyMetadata(string.Empty));
        
        /// <summary>
        /// Gets or sets a string which will be displayed in the tooltip above the ToolTipDescription.
        /// </summary>
        public string ToolTipTitle
        {
            get
            {
                return (string)GetValue(ToolTipTitleProperty);
            }
            set
            {
                SetValue(ToolTipTitleProperty, value);
            }
        }

        /// <summary>
        /// Identifies a custom dependency property which stores the string which will be displayed in below the ToolTipTitle.
        /// </summary>
        public static readonly DependencyProperty ToolTipDescriptionProperty = DependencyProperty.Register("ToolTipDescription", 
                                                                              typeof(string), 
                                                                              typeof(CustomRibbonMenuButton),
                                                                              new PropertyMetadata(string.Empty));

        /// <summary>
        /// Gets or sets the string which will be displayed in the tooltip below the ToolTipTitle.
        /// </summary>
        public string ToolTipDescription
        {
            get
            {
                return (string)GetValue(ToolTipDescriptionProperty);
            }
            set
            {
                SetValue(ToolTipDescriptionProperty, value);
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Mouse-ups on a Thumb or RepeatButton come from the list's scroll bar, so the popup must
        /// stay open for them; any other mouse-up inside the popup is taken as an item choice and
        /// closes it.
        /// </summary>
        private void PART_Popup_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Check if the thumb is being used
            if (e.OriginalSource is Thumb || e.OriginalSource is RepeatButton)
                return;

            // Close popup if a user has selected an item
            PART_Popup.IsOpen = false;
        }

        /// <summary>
        /// This handler is the only place the DropDownOpened routed event is raised.
        /// </summary>
        private void PART_Popup_Opened(object sender, System.EventArgs e)
        {
             RaiseDropDownOpenedEvent();
        }

        /// <summary>
        /// Toggling here in the preview phase and marking the event handled stops the button's own
        /// click handling. Without it, a popup with StaysOpen false would close on the outside
        /// click and the toggle would immediately reopen it, so a second click could never close
        /// the drop-down.
        /// </summary>
        private void PART_ToggleButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            PART_ToggleButton.IsChecked = !PART_ToggleButton.IsChecked;

            // Stop the Popup from closing and then opening again
            e.Handled = true;
        }

        /// <summary>
        /// Raising a dismiss event with mode Always on close tells enclosing ribbon popups, such as
        /// a collapsed group or the application menu, to close as well, so a choice in this list
        /// does not leave parent menus hanging open.
        /// </summary>
        private void PART_Popup_Closed(object sender, System.EventArgs e)
        {
            this.RaiseEvent(new RibbonDismissPopupEventArgs(RibbonDismissPopupMode.Always));
        }

        #endregion
    }
}
