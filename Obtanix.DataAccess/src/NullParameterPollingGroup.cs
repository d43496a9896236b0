namespace Obtanix.DataAccess
{
    /// <summary>A polling group that polls nothing, for documents with no device behind them.</summary>
    public partial class NullParameterPollingGroup : IParameterPollingGroup
    {
        public static readonly NullParameterPollingGroup Singleton = new NullParameterPollingGroup();

        public void Add(IUpdateValue parameter, object user)
        {
        }

        public void Remove(IUpdateValue parameter, object user)
        {
        }

        public void Dispose()
        {
        }
    }
}
