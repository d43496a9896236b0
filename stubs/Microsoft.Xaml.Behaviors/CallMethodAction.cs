// Stand-in for Microsoft.Xaml.Behaviors.Core.CallMethodAction (library not served), declared in the
// namespace that 009's xmlns:i maps: calls the public parameterless method MethodName on TargetObject
// (009's FileSelectionView calls FileSelectionViewModel.ClickBrowseButton()).
using System;
using System.Reflection;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public class CallMethodAction : TriggerAction
    {
        public static readonly DependencyProperty TargetObjectProperty =
            DependencyProperty.Register("TargetObject", typeof(object), typeof(CallMethodAction), new PropertyMetadata(null));

        public static readonly DependencyProperty MethodNameProperty =
            DependencyProperty.Register("MethodName", typeof(string), typeof(CallMethodAction), new PropertyMetadata(null));

        public object TargetObject
        {
            get { return GetValue(TargetObjectProperty); }
            set { SetValue(TargetObjectProperty, value); }
        }

        public string MethodName
        {
            get { return (string)GetValue(MethodNameProperty); }
            set { SetValue(MethodNameProperty, value); }
        }

        protected internal override void Invoke(object parameter)
        {
            object target = TargetObject;
            // With no TargetObject this stub does nothing, whereas the library calls the method on
            // the associated object.
            if (target == null || string.IsNullOrEmpty(MethodName))
            {
                return;
            }

            // Only a public parameterless method is found here; the library also accepts a method
            // taking a sender and EventArgs.
            MethodInfo method = target.GetType().GetMethod(MethodName, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (method == null)
            {
                throw new ArgumentException(string.Format("{0} has no public method {1}().", target.GetType().Name, MethodName));
            }
            method.Invoke(target, null);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new CallMethodAction();
        }
    }
}
