/*
 * Attached properties that keep a PasswordBox's Password in step with a bindable string, since
 * Password itself is a plain CLR property and cannot be bound. Setting BindPassword to true
 * subscribes HandlePasswordChanged to the box's PasswordChanged event. Each change in the box is
 * then copied into BoundPassword, and a change to BoundPassword from a binding is written back
 * into the box. The private UpdatingPassword flag is set around the copy in HandlePasswordChanged.
 * It tells OnBoundPasswordChanged that the change came from the box itself, so it does not assign
 * Password again.
 */
using System.Windows;
using System.Windows.Controls;
namespace Obtanix.ToolKitWpf.Security
{
   public class PasswordBoxAssistant
   {
      public static readonly DependencyProperty BoundPassword =
         DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxAssistant), 
         new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

      public static readonly DependencyProperty BindPassword =
         DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(PasswordBoxAssistant), 
         new PropertyMetadata(false, OnBindPasswordChanged));

      /// <summary>
      /// Per-object re-entrancy flag, true only while HandlePasswordChanged is writing
      /// BoundPassword.
      /// </summary>
      private static readonly DependencyProperty UpdatingPasswordProperty =
         DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordBoxAssistant), 
         new PropertyMetadata(false));

      private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         PasswordBox passwordBox = d as PasswordBox;

         if (d == null || !GetBindPassword(d))
         {
            return;
         }

         // Disconnect the handler while we're updating.
         passwordBox.PasswordChanged -= HandlePasswordChanged;

         string newPassword = (string)e.NewValue;

         // Skips the write-back when the new value came from the box, which would otherwise
         // reassign Password to the text it already holds.
         if (!GetUpdatingPassword(passwordBox))
         {
            passwordBox.Password = newPassword;
         }

         // Now, reconnect the handler.
         passwordBox.PasswordChanged += HandlePasswordChanged;
      }

      private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
      {
         PasswordBox passwordBox = dp as PasswordBox;

         if (passwordBox == null)
         {
            return;
         }

         // Old and new values decide the subscription. False to true only adds the handler, and
         // true to false only removes it, so the box holds one subscription while bound.
         bool wasBound = (bool)(e.OldValue);
         bool needToBind = (bool)(e.NewValue);

         if (wasBound)
         {
            passwordBox.PasswordChanged -= HandlePasswordChanged;
         }

         if (needToBind)
         {
            passwordBox.PasswordChanged += HandlePasswordChanged;
         }
      }

      private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
      {
         PasswordBox passwordBox = sender as PasswordBox;

         // Set a flag to indicate that we're updating the password.
         SetUpdatingPassword(passwordBox, true);
         // Push the new password into the BoundPassword property.
         SetBoundPassword(passwordBox, passwordBox.Password);
         SetUpdatingPassword(passwordBox, false);
      }

      public static void SetBindPassword(DependencyObject dp, bool value)
      {
         dp.SetValue(BindPassword, value);
      }

      public static bool GetBindPassword(DependencyObject dp)
      {
         return (bool)dp.GetValue(BindPassword);
      }

      public static string GetBoundPassword(DependencyObject dp)
      {
         return (string)dp.GetValue(BoundPassword);
      }

      public static void SetBoundPassword(DependencyObject dp, string value)
      {
         dp.SetValue(BoundPassword, value);
      }

      private static bool GetUpdatingPassword(DependencyObject dp)
      {
         return (bool)dp.GetValue(UpdatingPasswordProperty);
      }

      private static void SetUpdatingPassword(DependencyObject dp, bool value)
      {
         dp.SetValue(UpdatingPasswordProperty, value);
      }
   }
}
