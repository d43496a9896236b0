// Stand-in for PkiCache.Core.PkiService (outside code, not served by any registry): the members that
// Obtanix.Servlink/src/Tcp/ConnectionBuilder.cs calls. It keeps the SSH host keys that a user chose to
// trust and cache in a text file, one "host<TAB>key<TAB>approved by" line per host, in the folder given to
// the constructor, else the one the PKICACHE_FOLDER environment variable names, else %LOCALAPPDATA%/PkiCache.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PkiCache.Core
{
    public class PkiService
    {
        /// <summary>The environment variable that names the store folder when the constructor gets none.</summary>
        public const string FolderSetting = "PKICACHE_FOLDER";

        public const string StoreFileName = "fingerprints.txt";

        private static readonly object FileLock = new object();

        public PkiService(string storeFolder)
        {
            var folder = !string.IsNullOrEmpty(storeFolder) ? storeFolder : Environment.GetEnvironmentVariable(FolderSetting);
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PkiCache");
            }
            StorePath = Path.Combine(folder, StoreFileName);
        }

        public string StorePath { get; }

        /// <summary>True when the store holds exactly this key for this host.</summary>
        public bool IsApprovedFingerprint(string key, string host)
        {
            string stored;
            return ReadStore().TryGetValue(host ?? string.Empty, out stored) && string.Equals(stored, key, StringComparison.Ordinal);
        }

        /// <summary>The question to put to the user about an unknown (or changed) host key.</summary>
        public string GetFingerprintMessage(string key, string host, string product)
        {
            string stored;
            if (ReadStore().TryGetValue(host ?? string.Empty, out stored))
            {
                return "WARNING: the host key of " + host + " has changed since " + product + " last trusted it.\n" +
                       "Trusted key: " + stored + "\nOffered key: " + key + "\n" +
                       "Someone may be intercepting the connection. Trust the new key?";
            }
            return "The authenticity of host " + host + " cannot be established.\n" +
                   "Its key fingerprint is " + key + ".\n" +
                   "Do you trust this host and want " + product + " to connect to it?";
        }

        public string GetFingerprintHelpMessage(string product)
        {
            return "Compare the fingerprint with the one the device shows (or its administrator gives). " +
                   "Trust it only if they match. Cache it to let " + product + " connect without asking again; " +
                   "a key trusted without caching is asked for again on the next connection.";
        }

        /// <summary>
        /// Records the user's answer: a trusted key to cache replaces the host's entry in the store; a
        /// key trusted only once, or a refused key, leaves the store as it is. Returns what was done.
        /// </summary>
        public string ProcessFingerprint(string key, string host, bool trust, bool cache, PkiParentProcessDetails details)
        {
            var by = details == null ? "unknown" : details.Name;
            if (!trust)
            {
                return "Host key " + key + " of " + host + " was refused by " + by + ".";
            }
            if (!cache)
            {
                return "Host key " + key + " of " + host + " was trusted once by " + by + " (not cached).";
            }
            lock (FileLock)
            {
                var lines = ReadLines().Where(fields => fields[0] != host).Select(fields => string.Join("\t", fields)).ToList();
                lines.Add(host + "\t" + key + "\t" + by);
                Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
                var temporary = StorePath + ".tmp";
                File.WriteAllLines(temporary, lines);
                if (File.Exists(StorePath))
                {
                    File.Delete(StorePath);
                }
                File.Move(temporary, StorePath);
            }
            return "Host key " + key + " of " + host + " was trusted and cached by " + by + " in " + StorePath + ".";
        }

        private Dictionary<string, string> ReadStore()
        {
            var store = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var fields in ReadLines())
            {
                store[fields[0]] = fields[1];
            }
            return store;
        }

        private IEnumerable<string[]> ReadLines()
        {
            lock (FileLock)
            {
                if (!File.Exists(StorePath))
                {
                    return new string[0][];
                }
                return File.ReadAllLines(StorePath)
                    .Select(line => line.Split('\t'))
                    .Where(fields => fields.Length >= 2)
                    .ToList();
            }
        }
    }
}
