using System;
using System.Linq;

namespace Obtanix.DataAccess.Security
{
    /// <summary>
    /// A host key offered by a device, shown to the user for confirmation. CanTrust and CanCache
    /// carry the user's answer back to the connection that asked.
    /// </summary>
    public partial class FingerPrint
    {
        public FingerPrint(byte[] key, string keyName, int keyLength, string hostName)
        {
            Key = key ?? new byte[0];
            KeyName = keyName;
            KeyLength = keyLength;
            HostName = hostName;
        }

        public byte[] Key { get; }

        public string KeyName { get; }

        public int KeyLength { get; }

        public string HostName { get; }

        /// <summary>The key as colon separated lower case hex bytes, e.g. "0a:1b:ff".</summary>
        public string KeyAsText
        {
            get { return string.Join(":", Key.Select(b => b.ToString("x2"))); }
        }

        public string Message { get; set; }

        public string HelpMessage { get; set; }

        public bool CanTrust { get; set; }

        public bool CanCache { get; set; }

        public override string ToString()
        {
            return KeyName + " " + KeyLength + " " + KeyAsText;
        }
    }
}
