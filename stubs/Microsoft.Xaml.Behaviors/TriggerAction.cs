// Stand-in for Microsoft.Xaml.Behaviors.TriggerAction (library not served): the work a trigger runs
// when it fires.
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class TriggerAction : Animatable
    {
        protected internal abstract void Invoke(object parameter);
    }
}
