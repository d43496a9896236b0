/*
 * Shows a status message whose icon and colour follow its type: error, warning or information.
 * StatusDisplayType and StatusText are dependency properties that can be set or bound from XAML.
 * StatusBrush and ImageResourceKey are plain computed properties derived from the type. Because
 * the derived properties are not dependency properties, a change callback on the type raises
 * PropertyChanged for both, so bindings to them pick up the new values.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// Interaction logic for StatusDisplay.xaml
    /// </summary>
    public partial class StatusDisplay : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Raised only for StatusBrush and ImageResourceKey; the dependency properties notify
        /// through WPF's own property system.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Supported Types of Status Displays
        /// </summary>
        public enum StatusType
        {
            /// <summary>
            /// Error is the first member, so it is the enum's default value. Since the registration
            /// gives no default, an unset StatusDisplayType reads as Error.
            /// </summary>
            Error,
            Warning,
            Information
        }

        #region Dependency Properties

        // StatusDisplayType
        public static readonly DependencyProperty StatusDisplayTypeProperty =
            DependencyProperty.Register("StatusDisplayType", typeof(StatusDisplay.StatusType), typeof(StatusDisplay),
            new UIPropertyMetadata(new PropertyChangedCallback(SetStatusDisplayType)));

        /// <summary>
        /// Fires to update the properties we need from this control.
        /// </summary>
        private static void SetStatusDisplayType(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by all instances, so it casts d to reach the
            // control whose type changed. WPF calls it only when the value actually changes.
            StatusDisplay thisStatusDisplay = (StatusDisplay)d;

            // Both derived properties depend on the type, so both must be announced; leaving one
            // out would keep its binding on the old icon or colour.
            thisStatusDisplay.SignalPropertyChanged("ImageResourceKey");
            thisStatusDisplay.SignalPropertyChanged("StatusBrush");
        }

        public StatusDisplay.StatusType StatusDisplayType
        {
            get
            {
                return (StatusDisplay.StatusType)GetValue(StatusDisplayTypeProperty);
            }
            set
            {
                SetValue(StatusDisplayTypeProperty, value);
            }
        }

        // StatusText
        public static readonly DependencyProperty StatusTextProperty =
            DependencyProperty.Register("StatusText", typeof(string), typeof(StatusDisplay));

        /// <summary>
        /// Has no change callback, because nothing else is derived from the text.
        /// </summary>
        public string StatusText
        {
            get
            {
                return (string)GetValue(StatusTextProperty);
            }
            set
            {
                SetValue(StatusTextProperty, value);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the correct brush for the current status type.
        /// </summary>
        public System.Windows.Media.SolidColorBrush StatusBrush
        {
            get
            {
                // Any value other than Error or Warning, including Information, falls through to
                // the information brush.
                switch (this.StatusDisplayType)
                {
                    case StatusType.Error:
                        // Looks up the brush in application resources each time the getter runs.
                        // FindResource throws if the key is missing, and the 'as' cast gives null
                        // if the resource is not a SolidColorBrush.
                        return Application.Current.FindResource("ValidationErrorElement") as System.Windows.Media.SolidColorBrush;
                    case StatusType.Warning:
                        return Application.Current.FindResource("ValidationWarningElement") as System.Windows.Media.SolidColorBrush;
                    default:
                        return Application.Current.FindResource("ValidationInformationElement") as System.Windows.Media.SolidColorBrush;
                }
            }
        }

        /// <summary>
        /// Returns the correct access key for the status enum that is passed.
        /// </summary>
        public string ImageResourceKey
        {
            get
            {
                // Returns only a resource key name; the image itself is resolved by whatever binds
                // to this property.
                switch (this.StatusDisplayType)
                {
                    case StatusType.Error:
                        return "ErrorWarningXAML";
                    case StatusType.Warning:
                        return "WarningXAML";
                    default:
                        return "InformationXAML";
                }
            }
        }

        #endregion

        #region Methods

        public StatusDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This method signals a property has changed and fires the correct event handler with the correct signature.
        /// </summary>
        /// <param name="propertyName">The property thats changing</param>
        private void SignalPropertyChanged(string propertyName)
        {
            // Checks for subscribers first, because invoking a null event would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
