/*
 * Keeps one update group per session in _groups, with a shared NoSession key for parameters whose
 * Session is null. While a session's group exists, the class subscribes to that session's
 * Reconnecting event, so a reconnect aborts the group's running round. The timer is created by the
 * first Add and disposed when the last group is removed or on Dispose. Its callback only posts
 * Poll, so groups are polled on the chosen synchronizer rather than on the timer thread.
 * Suspension is static: suspending one session pauses it in every polling group of the process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Polls its parameters at a fixed rate. Parameters are grouped by session into update
    /// groups (built by the factory given, by default a plain UpdateGroup); on each tick every
    /// group whose previous round has ended and whose session is connected reads all its
    /// parameters once. Ticks run on the ISynchronizeInvoke given, else on the
    /// SynchronizationContextProvider's context. A parameter added to an idle group is read at
    /// once.
    /// </summary>
    public partial class ParameterPollingGroup : IParameterPollingGroup
    {
        /// <summary>
        /// The factory receives the session (null for the NoSession group), the polling rate and
        /// the callback the group is to call after a round.
        /// </summary>
        public delegate IUpdateGroup UpdateGroupFactory(ISession session, int rate, Action<IUpdateGroup> updated);

        /// <summary>
        /// The dictionary key for the group of parameters without a session, since Dictionary does
        /// not accept a null key.
        /// </summary>
        private static readonly object NoSession = new object();
        /// <summary>
        /// Static, so suspension applies across all instances; it is read and written only under a
        /// lock on the set itself.
        /// </summary>
        private static readonly HashSet<ISession> SuspendedSessions = new HashSet<ISession>();

        private readonly Dictionary<object, IUpdateGroup> _groups = new Dictionary<object, IUpdateGroup>();
        private readonly ISynchronizeInvoke _synchronizeObject;
        private readonly SynchronizationContext _context;
        private readonly UpdateGroupFactory _factory;
        /// <summary>
        /// Used by the timer both as the first delay and as the period, in milliseconds.
        /// </summary>
        private readonly int _rate;
        private Timer _timer;
        private bool _isDisposed;

        public ParameterPollingGroup()
            : this((int)Priority.Default)
        {
        }

        /// <summary>
        /// The default factory ignores the session and builds a plain UpdateGroup; with no
        /// synchronizer, ticks are posted to the captured SynchronizationContext.
        /// </summary>
        public ParameterPollingGroup(int rate)
            : this(null, (session, r, updated) => new UpdateGroup(r, updated), rate)
        {
        }

        public ParameterPollingGroup(ISynchronizeInvoke synchronizeObject, UpdateGroupFactory updateGroupFactory)
            : this(synchronizeObject, updateGroupFactory, (int)Priority.Default)
        {
        }

        public ParameterPollingGroup(ISynchronizeInvoke synchronizeObject, UpdateGroupFactory updateGroupFactory, int rate)
        {
            _synchronizeObject = synchronizeObject;
            // Captured at construction even when a synchronizer is given, but used only when
            // _synchronizeObject is null.
            _context = SynchronizationContextProvider.Singleton.Context;
            _factory = updateGroupFactory;
            _rate = rate;
        }

        public int Rate => _rate;

        /// <summary>
        /// Also true when there are no groups at all.
        /// </summary>
        public bool IsEmpty => _groups.Values.All(group => group.IsEmpty);

        public void Add(IUpdateValue parameter, object user)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            var session = parameter.Session;
            object key = session ?? NoSession;
            IUpdateGroup group;
            if (!_groups.TryGetValue(key, out group))
            {
                // A new group causes one Reconnecting subscription for its session; the NoSession
                // group has none.
                group = _factory(session, _rate, GroupUpdated);
                _groups.Add(key, group);
                if (session != null)
                {
                    session.Reconnecting += SessionReconnecting;
                }
            }
            group.Add(parameter, user);
            // An idle group whose session is connected, or absent, is read at once, so the new
            // parameter gets a value before the first tick.
            if (!group.IsUpdating && (session == null || session.IsConnected))
            {
                group.UpdateParameters();
            }
            // Only the first call creates the timer; later calls leave it running.
            StartTimer();
        }

        public void Remove(IUpdateValue parameter, object user)
        {
            // This must find the same key as Add did, so the parameter's Session must not have
            // changed since it was added.
            object key = parameter.Session ?? NoSession;
            IUpdateGroup group;
            if (!_groups.TryGetValue(key, out group))
            {
                return;
            }
            group.Remove(parameter, user);
            // An emptied group is cleared and dropped together with its Reconnecting subscription,
            // and the timer stops once no group remains.
            if (group.IsEmpty)
            {
                group.Clear();
                _groups.Remove(key);
                if (parameter.Session != null)
                {
                    parameter.Session.Reconnecting -= SessionReconnecting;
                }
            }
            if (_groups.Count == 0)
            {
                StopTimer();
            }
        }

        public void Dispose()
        {
            // The flag is set first, so a later Add throws ObjectDisposedException and a tick that
            // is already queued returns early in Poll.
            _isDisposed = true;
            StopTimer();
            foreach (var entry in _groups)
            {
                entry.Value.Clear();
                var session = entry.Key as ISession;
                if (session != null)
                {
                    session.Reconnecting -= SessionReconnecting;
                }
            }
            _groups.Clear();
        }

        /// <summary>Stops polling of the session's parameters in every group until Restore.</summary>
        public static void Suspend(ISession session)
        {
            lock (SuspendedSessions)
            {
                SuspendedSessions.Add(session);
            }
        }

        public static void Restore(ISession session)
        {
            lock (SuspendedSessions)
            {
                SuspendedSessions.Remove(session);
            }
        }

        private static bool IsSuspended(ISession session)
        {
            lock (SuspendedSessions)
            {
                return SuspendedSessions.Contains(session);
            }
        }

        /// <summary>One polling round (normally run by the timer).</summary>
        public void Poll()
        {
            if (_isDisposed)
            {
                return;
            }
            // A snapshot is walked, so callbacks run during UpdateParameters may add or remove
            // groups.
            foreach (var entry in _groups.ToArray())
            {
                var session = entry.Key as ISession;
                // A group still reading from an earlier tick is skipped, so rounds never overlap;
                // the NoSession group is skipped only while it is updating.
                if (entry.Value.IsUpdating || (session != null && (session.IsDisposed || !session.IsConnected || IsSuspended(session))))
                {
                    continue;
                }
                entry.Value.UpdateParameters();
            }
        }

        private void GroupUpdated(IUpdateGroup group)
        {
        }

        /// <summary>
        /// Aborts the running round of the reconnecting session's group; Poll then skips that group
        /// for as long as the session is not connected.
        /// </summary>
        private void SessionReconnecting(ISession session)
        {
            IUpdateGroup group;
            if (_groups.TryGetValue(session, out group))
            {
                group.AbortUpdate();
            }
        }

        private void StartTimer()
        {
            if (_timer == null)
            {
                // For example, a rate of 1000 gives a first tick after 1000 ms and then one every
                // 1000 ms.
                _timer = new Timer(TimerElapsed, null, _rate, _rate);
            }
        }

        private void StopTimer()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        private void TimerElapsed(object state)
        {
            // Checked here too, because a System.Threading.Timer callback can still run after the
            // timer has been disposed.
            if (_isDisposed)
            {
                return;
            }
            if (_synchronizeObject != null)
            {
                // BeginInvoke does not wait, so the timer thread never blocks on the target; a
                // group still busy when the next Poll runs is skipped there.
                _synchronizeObject.BeginInvoke(new Action(Poll), null);
            }
            else
            {
                _context.Post(s => Poll(), null);
            }
        }
    }
}
