/*
 * A user control that exposes a bindable ErrorText string through a registered dependency
 * property, so markup or a parent binding can supply the error text.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Connection
{
   /// <summary>
   /// Interaction logic for ErrorDisplay.xaml
   /// </summary>
   public partial class ErrorDisplay : UserControl
   {
      #region Constructors
      public ErrorDisplay()
      {
         InitializeComponent();
      }
      #endregion

      #region Public Properties

      public string ErrorText
      {
         get { return (string)GetValue(ErrorTextProperty); }
         set { SetValue(ErrorTextProperty, value); }
      }

      #endregion

      #region Public Members

      /// <summary>
      /// Registered without metadata, so the default is null and no change callback runs.
      /// </summary>
      public static readonly DependencyProperty ErrorTextProperty =
          DependencyProperty.Register("ErrorText", typeof(string), typeof(ErrorDisplay));

      #endregion
   }
}
