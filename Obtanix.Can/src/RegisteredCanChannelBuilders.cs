using System.Collections.Generic;

namespace Obtanix.Can
{
    /// <summary>
    /// Channel builders of adapters that come from outside this assembly, such as the loopback
    /// adapter of stubs/LoopbackCan. CanNetwork.CreateNetworks lists them after the vendor adapters.
    /// </summary>
    public static class RegisteredCanChannelBuilders
    {
        static readonly List<ICanChannelBuilder> _builders = new List<ICanChannelBuilder>();

        public static void Add(ICanChannelBuilder builder)
        {
            lock (_builders)
            {
                _builders.Add(builder);
            }
        }

        public static void Remove(ICanChannelBuilder builder)
        {
            lock (_builders)
            {
                _builders.Remove(builder);
            }
        }

        internal static ICanChannelBuilder[] All
        {
            get
            {
                lock (_builders)
                {
                    return _builders.ToArray();
                }
            }
        }
    }
}
