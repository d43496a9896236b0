using System.Threading;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The context on which sessions, connections and polling groups run their callbacks: the
    /// application's UI context, or one an automation host sets. Until one is set, the context of
    /// the thread that first asks (or a thread-pool context) is used.
    /// </summary>
    public sealed partial class SynchronizationContextProvider
    {
        public static readonly SynchronizationContextProvider Singleton = new SynchronizationContextProvider();

        private SynchronizationContext _context;

        private SynchronizationContextProvider()
        {
        }

        public SynchronizationContext Context
        {
            get
            {
                if (_context == null)
                {
                    _context = SynchronizationContext.Current ?? new SynchronizationContext();
                }
                return _context;
            }
            set { _context = value; }
        }
    }
}
