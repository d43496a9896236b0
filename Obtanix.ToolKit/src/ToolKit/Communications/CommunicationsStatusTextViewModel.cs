/*
 * Builds a one-line status text from a network and its sessions, and raises PropertyChanged only
 * when that text actually changes. Setting Network moves the StatusChanged and PropertyChanged
 * handlers to the new network, subscribes to its current sessions and recomputes the text. Later
 * status, network or session changes recompute it the same way. After SetTextAndIgnoreUpdates,
 * every recompute is dropped until RestoreUpdateListening clears the flag and recomputes at once.
 */
using System.ComponentModel;
using System.Linq;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Communications
{
    /// <summary>
    /// The status bar's text about communications: whether the network given is connected, to
    /// which device or how many, or suspended, kept up to date as the network and its sessions
    /// change. SetTextAndIgnoreUpdates shows a text of the caller's (while a procedure uses the
    /// link) until RestoreUpdateListening.
    /// </summary>
    public class CommunicationsStatusTextViewModel : INotifyPropertyChanged
    {
        public const string DisconnectedText = "Disconnected";

        private INetwork _network;
        /// <summary>
        /// Holds the sessions whose PropertyChanged is subscribed, so those handlers can be
        /// detached later; it starts empty so the first ListenToSessions has nothing to detach.
        /// </summary>
        private ISession[] _sessions = new ISession[0];
        private string _text = DisconnectedText;
        private bool _ignoringUpdates;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Text
        {
            get { return _text; }
            private set
            {
                // Skipping equal text keeps a burst of session changes that give the same status
                // from raising repeated notifications.
                if (_text == value)
                {
                    return;
                }
                _text = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
            }
        }

        /// <summary>The network whose state is shown; null when none is connected.</summary>
        public INetwork Network
        {
            get { return _network; }
            set
            {
                // Detaching from the old network first stops it from changing this text after it
                // has been replaced.
                if (_network != null)
                {
                    _network.StatusChanged -= NetworkStatusChanged;
                    _network.PropertyChanged -= NetworkPropertyChanged;
                }
                _network = value;
                if (_network != null)
                {
                    _network.StatusChanged += NetworkStatusChanged;
                    _network.PropertyChanged += NetworkPropertyChanged;
                }
                ListenToSessions();
                UpdateText();
            }
        }

        public void SetTextAndIgnoreUpdates(string statusText)
        {
            _ignoringUpdates = true;
            Text = statusText;
        }

        public void RestoreUpdateListening()
        {
            _ignoringUpdates = false;
            UpdateText();
        }

        private void NetworkStatusChanged(INetwork network)
        {
            // A status change can add or remove sessions, so the subscriptions are renewed before
            // the text is recomputed.
            ListenToSessions();
            UpdateText();
        }

        private void NetworkPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateText();
        }

        private void SessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateText();
        }

        private void ListenToSessions()
        {
            foreach (var session in _sessions)
            {
                session.PropertyChanged -= SessionPropertyChanged;
            }
            // The session list is re-read on each call, so handlers follow the sessions as they
            // stand at that moment.
            _sessions = _network == null ? new ISession[0] : _network.Sessions;
            foreach (var session in _sessions)
            {
                session.PropertyChanged += SessionPropertyChanged;
            }
        }

        private void UpdateText()
        {
            // Subscriptions stay in place while updates are ignored; only the recompute is
            // skipped, and RestoreUpdateListening catches up.
            if (_ignoringUpdates)
            {
                return;
            }
            Text = StatusText();
        }

        private string StatusText()
        {
            if (_network == null)
            {
                return DisconnectedText;
            }
            // Suspension outranks every session state; the network's ToString names it in the
            // text.
            if (_network.IsCommunicationSuspended)
            {
                return "Communications suspended - " + _network;
            }
            // Reads _network.Sessions afresh rather than _sessions. For example, with two of three
            // sessions connected the text is "Connected - 2 devices on " plus the network, with
            // one it is that session's DeviceNetworkId, with sessions but none connected it is
            // "Connecting - ", and with no sessions it is DisconnectedText.
            var connected = _network.Sessions.Where(session => session.IsConnected).ToArray();
            if (connected.Length == 1)
            {
                return "Connected - " + connected[0].DeviceNetworkId;
            }
            if (connected.Length > 1)
            {
                return "Connected - " + connected.Length + " devices on " + _network;
            }
            return _network.Sessions.Length > 0 ? "Connecting - " + _network : DisconnectedText;
        }
    }
}
