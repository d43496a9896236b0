/*
 * Returns the single group that polls nothing for every priority, so all requests share one
 * instance.
 */
namespace Obtanix.DataAccess
{
    /// <summary>Hands out only the polling group that polls nothing.</summary>
    public partial class NullParameterPollingGroupProvider : IParameterPollingGroupProvider
    {
        public static readonly NullParameterPollingGroupProvider Singleton = new NullParameterPollingGroupProvider();

        public IParameterPollingGroup GetParameterPollingGroup(Priority priority)
        {
            return NullParameterPollingGroup.Singleton;
        }

        /// <summary>
        /// Nothing to release: the shared group is not disposed here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
