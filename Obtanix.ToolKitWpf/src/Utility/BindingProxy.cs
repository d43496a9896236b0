using System.Windows;

namespace Obtanix.ToolKitWpf.Utility
{
    /// <summary>
    /// As a Freezable held in resources, this inherits the data context, so elements outside the
    /// visual tree can bind through it.
    /// </summary>
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable requires this override to create new instances when it clones.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        /// <summary>
        /// Property used to provide a Data object that is not in the data context.
        /// This is useful for accessing commands on a viewmodel, since datagridTextColumns don't have a Command property.
        /// 
        /// The Data object can be accessed via XAML as below...
        /// <local:BindingProxy x:Key="proxy" Data="{Binding}" />
        /// 
        /// this bindings path's command property...
        /// Binding Data.CommandName, Source={StaticResource proxy}
        /// 
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
    }
}
