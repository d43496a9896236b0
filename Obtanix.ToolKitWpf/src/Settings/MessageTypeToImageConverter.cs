using System;
using System.Windows;
using System.Windows.Data;

namespace Obtanix.ToolKitWpf.Settings
{
  /// <summary>
  /// Converter to provide messages image for Settings conversion messages
  /// </summary>
  internal class MessageTypeToImageConverter : IValueConverter
  {
    /// <summary>
    /// Retrieves the right image from xaml resources depending on the type of message received.
    /// </summary>
    /// <param name="value">Type of message received.</param>
    /// <param name="targetType">Not used.</param>
    /// <param name="parameter">Not used.</param>
    /// <param name="culture">Not used.</param>
    /// <returns>Image to display.</returns>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // The value must be a MessageType; any other type or null throws an invalid cast here.
      var messageType = (SettingsConversionMessagesViewModel.MessageType)value;

      switch (messageType)
      {
        case SettingsConversionMessagesViewModel.MessageType.Error:
          return Application.Current.FindResource("ErrorXAML");
        case SettingsConversionMessagesViewModel.MessageType.Warning:
          return Application.Current.FindResource("WarningXAML");
        case SettingsConversionMessagesViewModel.MessageType.Information:
          return Application.Current.FindResource("InformationXAML");
        // Unknown message types show no image.
        default:
          return null;
      }
    }

    /// <summary>
    /// Conversion is one-way; values from the view are ignored.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return null;
    }
  }
}
