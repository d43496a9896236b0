using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.ToolOptions
{
    /// <summary>
    /// The options a user keeps with a tool: the networks last used and the properties of each
    /// network, stored in the tool's user options file (<see cref="Services.JsonFileService.UserOptionsFileExtension"/>).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class ToolUserOptions : IToolOptions
    {
        /// <summary>
        /// The layout written today; files of versions 2 to 10 hold trend charts of an older layout
        /// and are converted on load.
        /// </summary>
        public const int LatestVersion = 11;

        private List<ToolOptionsNetworkProperties> _networkProperties = new List<ToolOptionsNetworkProperties>();
        private string _lastUsedNetworkName;
        private string _lastUsedCanNetworkName;
        private bool _useDefaultPort;
        private SynchronizationContext _synchronizer;

        public ToolUserOptions()
        {
            Version = LatestVersion;
        }

        /// <summary>
        /// The version of the file these options were read from; a save writes the latest.
        /// </summary>
        [JsonProperty]
        public int Version { get; private set; }

        [JsonProperty]
        public List<ToolOptionsNetworkProperties> NetworkProperties
        {
            get { return _networkProperties; }
            set
            {
                _networkProperties = value ?? new List<ToolOptionsNetworkProperties>();
                NotifyChanges();
            }
        }

        [JsonProperty]
        public string LastUsedNetworkName
        {
            get { return _lastUsedNetworkName; }
            set
            {
                _lastUsedNetworkName = value;
                NotifyChanges();
            }
        }

        [JsonProperty]
        public string LastUsedCanNetworkName
        {
            get { return _lastUsedCanNetworkName; }
            set
            {
                _lastUsedCanNetworkName = value;
                NotifyChanges();
            }
        }

        [JsonProperty]
        public bool UseDefaultPort
        {
            get { return _useDefaultPort; }
            set
            {
                _useDefaultPort = value;
                NotifyChanges();
            }
        }

        /// <summary>
        /// The context (the UI's) that the change notifications are raised through, whatever
        /// thread changes the options (a network's properties may change on its own thread).
        /// </summary>
        public void InitializeSynchronizer(SynchronizationContext synchronizer)
        {
            _synchronizer = synchronizer;
        }

        /// <summary>
        /// Marks the user options store as changed when these are its current options, so that the
        /// next save writes them.
        /// </summary>
        public void NotifyChanges()
        {
            if (_synchronizer != null)
            {
                _synchronizer.Send(state => MarkStoreChanged(), null);
            }
            else
            {
                MarkStoreChanged();
            }
        }

        private void MarkStoreChanged()
        {
            if (UserOptionsStore.Singleton.Options == this)
            {
                UserOptionsStore.Singleton.HasChanges = true;
            }
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            Version = LatestVersion;
        }
    }
}
