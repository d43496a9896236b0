using System;
using System.Globalization;
using System.Windows.Data;
using Obtanix.DataAccess;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// The status icon a control shows beside its value for the status of its parameter: none while
    /// the value is good (or not read yet), the lock while access is restricted, the disconnect
    /// icon while the device is away, the error icon for any other trouble.
    /// </summary>
    public class ParameterStatusToStatusImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is ParameterStatus))
            {
                return StatusImage.None;
            }
            switch ((ParameterStatus)value)
            {
                case 0:
                case ParameterStatus.Connected:
                case ParameterStatus.Unvalued:
                case ParameterStatus.None:
                    return StatusImage.None;
                case ParameterStatus.ReadRestricted:
                case ParameterStatus.WriteRestricted:
                case ParameterStatus.NotAuthorized:
                case ParameterStatus.SecurityHigher:
                case ParameterStatus.ParameterLocked:
                    return StatusImage.Lock;
                case ParameterStatus.Disconnected:
                    return StatusImage.Disconnect;
                default:
                    return StatusImage.Error;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
