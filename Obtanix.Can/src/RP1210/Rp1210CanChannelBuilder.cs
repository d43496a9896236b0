/*
 * Finds the installed RP1210 adapters that carry CAN and makes one channel builder for each.
 * CreateChannelBuilders reads the list of driver implementations from RP121032.INI, then reads
 * each implementation's INI file and matches its CAN protocol sections against its device
 * sections. ReadIni and Value reduce each file to "Section/Key" lookups. A builder keeps only the
 * implementation name and device ID until CreateChannel opens an Rp1210CanChannel with them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obtanix.Can.RP1210
{
    /// <summary>
    /// One RP1210 adapter that offers the CAN protocol. The adapters are found as RP1210 lists
    /// them: RP121032.INI in the Windows folder names the driver implementations, and each
    /// implementation's own INI file names its devices and the protocols they offer.
    /// </summary>
    internal sealed class Rp1210CanChannelBuilder : ICanChannelBuilder
    {
        readonly string _implementation;
        readonly short _deviceId;

        Rp1210CanChannelBuilder(string implementation, short deviceId, string description)
        {
            _implementation = implementation;
            _deviceId = deviceId;
            CanChannelIdentifier = "RP1210 - " + description;
        }

        /// <summary>One builder per device that offers CAN; none where no RP1210 driver is installed.</summary>
        public static ICanChannelBuilder[] CreateChannelBuilders()
        {
            var builders = new List<ICanChannelBuilder>();
            string windowsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            var support = ReadIni(Path.Combine(windowsFolder, "RP121032.INI"));
            string implementations;
            // When RP121032.INI or its APIImplementations entry is missing, the result is an empty
            // array rather than an error.
            if (support == null || !support.TryGetValue("RP1210Support/APIImplementations", out implementations))
                return builders.ToArray();

            foreach (var implementation in implementations.Split(',').Select(i => i.Trim()).Where(i => i.Length > 0))
            {
                var ini = ReadIni(Path.Combine(windowsFolder, implementation + ".INI"));
                if (ini == null)
                    continue;
                // Each [ProtocolInformationN] section whose ProtocolString lists CAN, in any
                // letter case, adds its Devices list. For example, ProtocolString "J1939,CAN" with
                // Devices "1,2" makes devices 1 and 2 eligible.
                var canDevices = ini.Where(entry => entry.Key.StartsWith("ProtocolInformation") && entry.Key.EndsWith("/ProtocolString")
                                                    && entry.Value.Split(',').Any(p => p.Trim().Equals("CAN", StringComparison.OrdinalIgnoreCase)))
                    .Select(entry => Value(ini, entry.Key.Substring(0, entry.Key.IndexOf('/')) + "/Devices"))
                    .SelectMany(devices => devices.Split(',')).Select(d => d.Trim()).ToList();
                foreach (var section in ini.Keys.Where(k => k.StartsWith("DeviceInformation") && k.EndsWith("/DeviceID")))
                {
                    string prefix = section.Substring(0, section.IndexOf('/'));
                    string deviceId = ini[section].Trim();
                    // A Devices entry of -1 in a CAN protocol section admits every device of the
                    // implementation.
                    if (!canDevices.Contains(deviceId) && !canDevices.Contains("-1"))
                        continue;
                    // A missing vendor name or device description leaves that part of the joined
                    // description empty.
                    builders.Add(new Rp1210CanChannelBuilder(implementation, short.Parse(deviceId),
                        Value(ini, "VendorInformation/Name") + " " + Value(ini, prefix + "/DeviceDescription")));
                }
            }
            return builders.ToArray();
        }

        /// <summary>The INI file as "Section/Key" to value; null when it does not exist.</summary>
        static Dictionary<string, string> ReadIni(string path)
        {
            if (!File.Exists(path))
                return null;
            // Keys match without regard to letter case, so "DeviceInformation1/DeviceID" also
            // finds "deviceinformation1/deviceid".
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string section = string.Empty;
            // A later line with the same section and key overwrites an earlier one. Keys that come
            // before any section header are stored as "/Key".
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                // The line is split only at its first '=', so a value may itself contain '='.
                // Lines that start with ';' are skipped.
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (line.Contains('=') && !line.StartsWith(";"))
                    values[section + "/" + line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return values;
        }

        static string Value(Dictionary<string, string> ini, string key)
        {
            string value;
            return ini.TryGetValue(key, out value) ? value : string.Empty;
        }

        public string CanChannelIdentifier { get; }

        public bool SupportsCanFd
        {
            get { return false; }
        }

        public ICanChannel CreateChannel(ICanApplicationProtocolFactory applicationProtocolFactory, CanNetwork.NetworkProperties properties, Action<string> connectFailed)
        {
            var channel = new Rp1210CanChannel(_implementation, _deviceId, CanChannelIdentifier, properties.CurrentBaudRate, applicationProtocolFactory);
            // The filter is set after the channel is built and before it is returned, so the
            // caller never holds an unfiltered channel.
            applicationProtocolFactory.ConfigureMessageFilter(channel);
            return channel;
        }
    }
}
