#region using

using System;
using System.Collections;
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
    /// Interaction logic for CustomRibbonSplitButton.xaml
    /// </summary>
    public partial class CustomRibbonSplitButton : UserControl
    {
        #region Constructor

        /// <summary>
        /// The header button runs Command; the separate toggle button only opens and closes the
        /// drop-down list. The toggle's IsChecked is two-way bound to the popup's IsOpen, so
        /// setting either one drives the other.
        /// </summary>
        public CustomRibbonSplitButton()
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
                                                                 typeof(CustomRibbonSplitButton));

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
        /// Raised from the popup's Opened handler, after the popup is shown, and bubbles so
        /// handlers higher in the tree can refresh ItemsSource before the user picks an item.
        /// </summary>
        private void RaiseDropDownOpenedEvent()
        {
            var newEventArgs = new RoutedEventArgs(CustomRibbonSplitButton.DropDownOpenedEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion

        /// <summary>
        /// Identifies a custom dependency property which stores a string representing the label to be
        /// displayed at the bottom of the ribbon split button.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(CustomRibbonSplitButton));

        /// <summary>
        /// Gets or sets the label to be dispayed at the bottom of the ribbon button.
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
        public static readonly DependencyProperty RibbonButtonStyleProperty = DependencyProperty.Register("RibbonButtonStyle", typeof(Style), typeof(CustomRibbonSplitButton));

        /// <summary>
        /// Gets or sets the ribbon button style that is used for this split button.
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
        /// for this ribbon split button.
        /// </summary>
        public static readonly DependencyProperty LargeImageSourceProperty = DependencyProperty.Register("LargeImageSource", typeof(ImageSource), typeof(CustomRibbonSplitButton));

        /// <summary>
        /// Gets or sets the large image source that will be displayed in the middle of the ribbon button, for this ribbon split button.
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
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(CustomRibbonSplitButton));

        /// <summary>
        /// Gets or sets a reference to the collection which will be used to populate the drop down with the menu items that comprise the content of the ribbon split button.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)GetValue(ItemsSourceProperty);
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
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(CustomRibbonSplitButton));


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
        /// Identifies a custom dependency property which stores a data template selector. This is an alternative property to ItemTemplate.
        /// Rather than having the user define a specific data template there are a collection of data templates which the user sets in the XAML file.
        /// The call back of the selector determines which data template to choose based on the model or data type of the item.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateSelectorProperty = DependencyProperty.Register("ItemTemplateSelector",
                                                                                 typeof(DataTemplateSelector),
                                                                                 typeof(CustomRibbonSplitButton));
        /// <summary>
        /// Gets or sets a data template selector. This is an alternative property to ItemTemplate.
        /// Rather than having the user define a specific data template there are a collection of data templates which the user sets in the XAML file.
        /// The call back of the selector determines which data template to choose based on the model or data type of the item.
        /// </summary>
        public DataTemplateSelector ItemTemplateSelector
        {
            get
            {
                return (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty);
            }
            set
            {
                SetValue(ItemTemplateSelectorProperty, value);
            }
        }

        /// <summary>
        /// Identifies a custom dependency property which stores a reference to the command that will be used when the button is clicked.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(CustomRibbonSplitButton));


        /// <summary>
        /// Gets or sets a reference to the command that will be used when the button is clicked.
        /// </summary>
        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        /// <summary>
        /// Identifies a custom dependency property which stores the command target.
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(CustomRibbonSplitButton));


        /// <summary>
        /// Gets or sets the command target.
        /// </summary>
        public IInputElement CommandTarget
        {
            get
            {
                return (IInputElement)GetValue(CommandTargetProperty);
            }
            set
            {
                SetValue(CommandTargetProperty, value);
            }
        }

        #region Tooltips

        /// <summary>
        /// Identifies a custom dependency property which stores the string which will be displayed in the tooltip above the ToolTipDescription.
        /// </summary>
        public static readonly DependencyProperty ToolTipTitleProperty = DependencyProperty.Register("ToolTipTitle", 
                                                                                             typeof(string), 
                                                                                             typeof(CustomRibbonSplitButton),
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
                                                                                             typeof(CustomRibbonSplitButton),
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

        #region KeyTip

        /// <summary>
        /// Identifies a custom dependency property which stores the KeyTip associated with this element. This property is optional.
        /// A Ribbon KeyTip is the UI that appears over a specific element when a user hits the Alt key.
        /// In order to activate a specific ribbon element the user needs to first hit the Alt key and then hit the letter(s) that is
        /// displayed in the associated KeyTip. If not specifically set then the KeyTip will default to the first letter of the Content
        /// property of the button's label.
        /// </summary>
        public static readonly DependencyProperty KeyTipProperty = DependencyProperty.Register("KeyTip", typeof(string), typeof(CustomRibbonSplitButton));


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
        #endregion

        /// <summary>
        /// Identifies a custom dependency property which stores the Boolean value indicating if this ribbon button is
        /// a regular ribbon button or a release 2010 ribbon button which is displayed in a tool bar (true.) By default this is false.
        /// </summary>
        public static readonly DependencyProperty IsToolBarButtonProperty = DependencyProperty.Register("IsToolBarButton", typeof(Boolean), typeof(CustomRibbonSplitButton), new PropertyMetadata(false));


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
        /// This is useful for the release 2010 ribbon split buttons where the popup may need to be displayed below the button even though the button is located
        /// in a menu which only allows for popups perpendicular to the tab holding this button.
        /// </summary>
        public static readonly DependencyProperty PopupActionElementProperty = DependencyProperty.Register("PopupActionElement", typeof(object), typeof(CustomRibbonSplitButton));


        /// <summary>
        /// Gets or sets the object that the popup will use as the PlacementTarget property for the popup instance.
        /// This property can bind, at the user level, to any element which will be defined as the target for the popup of this control.
        /// This is useful for the release 2010 ribbon split buttons where the popup may need to be displayed below the button even though the button is located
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

        #region Event Handlers

        /// <summary>
        /// A right-button release on the header opens the list only for tool bar buttons. Ordinary
        /// split buttons reach the list only through the toggle button, so for them a right click
        /// does nothing here.
        /// </summary>
        private void PART_HeaderButton_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {           
            // Open the popup if this button is contained the a release 2010 ribbon menu                    
            if (IsToolBarButton)           
                PART_Popup.IsOpen = true;     
        }

        /// <summary>
        /// Mouse-ups whose source is a Thumb or RepeatButton belong to the list's scroll bar and
        /// must leave the popup open; every other mouse-up is treated as a selection and closes it.
        /// </summary>
        private void PART_Popup_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {            
            // Check if the thumb of scroll bar is being used
            if (e.OriginalSource is Thumb || e.OriginalSource is RepeatButton)
                return;

            // Close popup if a user has selected an item
            PART_Popup.IsOpen = false;
        }

        private void PART_Popup_Opened(object sender, System.EventArgs e)
        {
             RaiseDropDownOpenedEvent();
        }

        /// <summary>
        /// Clicking the header always closes any open list before the command runs, because the
        /// toggle's IsChecked drives the popup's IsOpen. The event is not marked handled, so the
        /// header button still executes its Command.
        /// </summary>
        private void PART_HeaderButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            PART_ToggleButton.IsChecked = false;
        }

        /// <summary>
        /// Toggling in the preview phase and marking the event handled keeps the toggle button from
        /// processing the click itself. Otherwise a popup with StaysOpen false closes on the
        /// outside click and the toggle reopens it straight away.
        /// </summary>
        private void PART_ToggleButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            PART_ToggleButton.IsChecked = !PART_ToggleButton.IsChecked;

            // Stop the Popup from closing and then opening again
            e.Handled = true;
        }

        /// <summary>
        /// Closing sends a dismiss event with mode Always so enclosing ribbon popups close too once
        /// an item is chosen or the list is dismissed.
        /// </summary>
        private void PART_Popup_Closed(object sender, System.EventArgs e)
        {
            this.RaiseEvent(new RibbonDismissPopupEventArgs(RibbonDismissPopupMode.Always));
        }

        #endregion
    }
}
