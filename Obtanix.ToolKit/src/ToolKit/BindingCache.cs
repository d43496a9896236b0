/*
 * Keeps a saved map from view-qualified device network ids to tool device names. Assigning
 * FileName loads the map from a versioned file, and Save writes it back as JSON. Every key is
 * built by FullDeviceNetworkId from the current online view's name, a dot and the session's
 * network id, so one id can hold a separate binding in each view. Add, Remove and Rename edit the
 * map and raise BindingsChanged. FindBinding and RestoreBindings turn stored entries into
 * DeviceBinding objects through the OnlineView, which must be set before any entry can resolve.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitCore.Serialization;
using Obtanix.Utility;
using File = System.IO.File;
using System.IO;

namespace Obtanix.ToolKit
{
    public class BindingCache : IBindingCache
    {
        public const string FileExtension = ".wbind";
        private const int CurrentFileFormatVersion = 2; // must be updated if the BindingCache class ever has an incompatible change

        public event Action<DeviceBinding> BindingCreated;
        public event Action BindingsChanged;

        /// <summary>
        /// Keys are view-qualified network ids and values are tool device default names. Open
        /// replaces the whole dictionary with what it reads from the file.
        /// </summary>
        private IDictionary<string, string> _bindings = new Dictionary<string, string>();
        private string _fileName;
        private BindingCacheJsonSerializer _jsonSerializer = new BindingCacheJsonSerializer();
        /// <summary>
        /// Gives the view name used as the key prefix and resolves stored names to tool devices.
        /// While it is null, keys get an empty prefix and FindBinding returns null.
        /// </summary>
        private OnlineView _onlineView;

        public BindingCache()
        {}

        public BindingCache(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// The property can only be set. Setting it changes ViewName, so keys built afterwards
        /// carry the new view's prefix and entries stored under another view no longer match.
        /// </summary>
        public OnlineView OnlineView
        {
            set
            {
                _onlineView = value;
            }
        }
        /// <summary>
        /// These are the versions Open accepts: 1 is read with the restricted BinaryFormatter and
        /// CurrentFileFormatVersion with the JSON serializer.
        /// </summary>
        private static int[] _supportedVersions = new int[] { 1, CurrentFileFormatVersion };
        
        
        public static bool IsSupportedVersion(int formatVersion)
        {
            return Array.IndexOf(_supportedVersions, formatVersion) > -1; 
        }
        
        /// <summary>
        /// The associated filename
        /// </summary>
        /// <remarks>The existing file will be opened or a new one created when the filename is assigned</remarks>
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
                // Open keeps the current map when the file is missing, empty or unreadable, so
                // assigning a new name never clears the bindings already held.
                Open();
            }
        }

        public string GetDesignedDeviceName(ISession session)
        {
            // The null check avoids building a key such as "View." for a session with no id. An
            // unbound session yields an empty string, not null.
            if (session.DeviceNetworkId != null && _bindings.ContainsKey(FullDeviceNetworkId(session.DeviceNetworkId)))
            {
                return _bindings[FullDeviceNetworkId(session.DeviceNetworkId)];
            }
            return string.Empty; 
        }

        public string GetNetworkDeviceId(ToolDeviceToSidSpecificationsMap toolDevice)
        {
            return GetNetworkDeviceId(toolDevice.Name.DefaultName);
        }

        public string GetNetworkDeviceId(string toolDeviceName)
        {
            // This is a linear scan by value that only counts keys in the current view. If several
            // keys in the view hold the same name, the first one enumerated is returned.
            foreach (var pairs in _bindings)
            {
                if (pairs.Value.Equals(toolDeviceName) && ContainsCurrentView(pairs.Key))
                {
                    return pairs.Key; 
                }
            }
            return string.Empty;
        }

        public void Add(DeviceBinding binding)
        {
            // Dropping the session's old key here keeps the following Dictionary.Add from throwing
            // on a duplicate, and the tool device also loses its earlier network id in this view.
            Remove(binding.ToolDeviceToSpecificationsMap);
            Remove(binding.Session);
            _bindings.Add(FullDeviceNetworkId(binding.Session.DeviceNetworkId), binding.ToolDeviceToSpecificationsMap.Name.DefaultName);
            // Both Remove calls above already signal, so one Add raises BindingsChanged three
            // times.
            SignalBindingsChanged();
        }

        public bool Remove(ISession session)
        {
            return Remove(session.DeviceNetworkId);
        }

        public bool Remove(string deviceNetworkId)
        {
            // The method signals even when nothing was removed.
            var removed = _bindings.Remove(FullDeviceNetworkId(deviceNetworkId));
            SignalBindingsChanged();
            return removed;
        }

        public bool Remove(ToolDeviceToSidSpecificationsMap toolDevice)
        {
            // The value returned is already the full view-qualified key, so it is removed directly
            // without passing through FullDeviceNetworkId again.
            var toolDeviceName = GetNetworkDeviceId(toolDevice);
            var removed = !string.IsNullOrEmpty(toolDeviceName) && _bindings.Remove(toolDeviceName);
            SignalBindingsChanged();
            return removed;
        }

        public bool Rename(string oldName, ToolDeviceToSidSpecificationsMap toolDevice)
        {
            // The network id stays as the key and only the stored name changes. If the old name
            // has no binding in the current view, the method returns false without signalling.
            var networkId = GetNetworkDeviceId(oldName);

            if (string.IsNullOrEmpty(networkId))
                return false;

            if (! _bindings.Remove(networkId))
                return false;

            _bindings.Add(networkId, toolDevice.Name.DefaultName);
            SignalBindingsChanged();
            return true;
        }

        public void Save()
        {
            if (_fileName == null) return;
            Stream stream = null;
            try
            {
                // CreateStream truncates the file and writes a header with
                // CurrentFileFormatVersion before the JSON body. Failures are only traced, so
                // callers cannot tell that a save failed.
                stream = CreateStream();
                _jsonSerializer.Serialize(_bindings, stream);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error writing bindings file. " + ex.Message);
            }
            finally
            {
                // be sure to close the stream
                if (stream != null) stream.Close();
            }
        }

        /// <summary>
        /// Returns false if any session that has a SID document gets no binding from either lookup.
        /// Sessions without a SID document are skipped and do not affect the result. Each binding
        /// found raises BindingCreated and then BindingsChanged.
        /// </summary>
        public bool RestoreBindings(ISession[] sessions)
        {
            var allBindingsRestored = true;
            foreach (var session in sessions)
            {
                if (session.SidDocument == null)
                {
                    continue;
                }

                var freeBinding = FindBinding(session);
                if (freeBinding != null)
                {
                    SignalBindingCreated(freeBinding);
                    continue;
                }

                // The fallback passes the stored name for this session to the view. When there is
                // no entry, GetDesignedDeviceName supplies an empty string and that is passed on.
                var toolDeviceToMergeName = _onlineView != null ? _onlineView.GetDeviceName(GetDesignedDeviceName(session)) : null;
                if (_onlineView != null && toolDeviceToMergeName != null)
                {
                    var deviceBinding = new DeviceBinding(session, _onlineView.ToolDeviceToSidSpecificationsMaps[toolDeviceToMergeName]);
                    SignalBindingCreated(deviceBinding);
                }
                else
                {
                    // Issue in wbind file, no binding between sessionId and specification
                    allBindingsRestored = false;

                }
            }
            return allBindingsRestored;
        }

        private Stream CreateStream()
        {
            return
                new FormattedStream(
                    new FileStream(_fileName, FileMode.Create,
                                   FileAccess.Write, FileShare.None),
                    FormattedStream.FormatTypes.BindingCacheFileFormat,
                    CurrentFileFormatVersion);
        }

        private void Open()
        {
            if (!File.Exists(_fileName))
            {
                // Doesn't exist so there is nothing to do at this time
                return;
            }
            FormattedStream stream = null;
            try
            {
                stream =
                    new FormattedStream(new FileStream(_fileName, FileMode.Open,
                                                       FileAccess.Read, FileShare.None));
                // A file with nothing left to read after it is opened leaves the map as it is.
                if (stream.Position == stream.Length)
                {
                    stream.Close();
                    return;
                }
                // FormatExceptions thrown here are caught below and only traced, so an unreadable
                // file leaves the previous map in place.
                if (stream.FormatType != FormattedStream.FormatTypes.BindingCacheFileFormat)
                {
                    throw new FormatException("Unable to read bindings file. Unsupported file type.");
                }
                if (!IsSupportedVersion(stream.Version))
                {
                    throw new FormatException("Unsupported bindings file version: " + stream.Version + ".");
                }

                if (stream.Version > 1)
                {
                    _bindings = _jsonSerializer.Deserialize(stream);
                }
                else
                {
                    var binaryFormatter = new BinaryFormatter();
                    // The binder restricts which types the formatter may resolve to those of a
                    // string-to-string Dictionary. Any other type throws SerializationException,
                    // which the catch below traces.
                    binaryFormatter.Binder = new LegacyBindingsSerializationBinder();
                    _bindings = (Dictionary<string, string>)binaryFormatter.Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error reading bindings file. " + ex.Message);
            }
            finally
            {
                // be sure to close the stream
                if (stream != null) stream.Close();
            }
        }

        public DeviceBinding FindBinding(ISession session)
        {
            // Returns a binding only when a view is set, the session has an entry in the current
            // view, and the view recognises the stored tool device name.
            if (_onlineView != null && _bindings.Keys.Contains(FullDeviceNetworkId(session.DeviceNetworkId)))
            {
                var toolDevice = _onlineView.GetDeviceName(_bindings[FullDeviceNetworkId(session.DeviceNetworkId)]);
                if (toolDevice != null)
                {
                    return new DeviceBinding(session, _onlineView.ToolDeviceToSidSpecificationsMaps[toolDevice]);
                }
            }

            return null;
        }

        private string FullDeviceNetworkId(string deviceNetworkId)
        {
            // With view "Main" and id "12" the key is "Main.12". With no OnlineView the key is
            // ".12".
            return ViewName + "." + deviceNetworkId;
        }

        private bool ContainsCurrentView(string fullDeviceNetworkId)
        {
            // This only checks that the key begins with the view name. With no OnlineView the
            // prefix is empty, so every key matches.
            return fullDeviceNetworkId.StartsWith(ViewName);
        }

        private string ViewName
        {
            get
            {
                if (_onlineView == null)
                {
                    return string.Empty;
                }
                return _onlineView.Name.DefaultText;
            }
        }

        private void SignalBindingCreated(DeviceBinding binding)
        {
            // BindingCreated is raised before BindingsChanged, so handlers of the latter run after
            // the new binding has been announced.
            if (BindingCreated != null)
            {
                BindingCreated.Invoke(binding);
            }
            SignalBindingsChanged();
        }

        private void SignalBindingsChanged()
        {
            if (BindingsChanged != null)
            {
                BindingsChanged.Invoke();
            }
        }

        /// <summary>
        /// Only lets the types of a string to string dictionary through when reading legacy binary bindings files
        /// </summary>
        private sealed class LegacyBindingsSerializationBinder : SerializationBinder
        {
            /// <summary>
            /// Incoming type names are matched against these prefixes with ordinal comparison. The
            /// generic prefixes require System.String as the first type argument.
            /// </summary>
            private static readonly string[] AllowedTypePrefixes =
            {
                "System.Collections.Generic.Dictionary`2[[System.String,",
                "System.Collections.Generic.GenericEqualityComparer`1[[System.String,",
                "System.Collections.Generic.NonRandomizedStringEqualityComparer",
                "System.Collections.Generic.KeyValuePair`2[[System.String,"
            };

            /// <summary>
            /// System.String is returned directly. An allowed name is resolved with its assembly
            /// name, and Type.GetType throws if the type is not found. Any other name stops
            /// deserialization.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == "System.String")
                {
                    return typeof(string);
                }
                foreach (var prefix in AllowedTypePrefixes)
                {
                    if (typeName.StartsWith(prefix, StringComparison.Ordinal))
                    {
                        return Type.GetType(typeName + ", " + assemblyName, true);
                    }
                }
                throw new SerializationException("Unexpected type in bindings file: " + typeName);
            }
        }
    }
}
