using System;
using System.Collections.Generic;

namespace Obtanix.Sid
{
    /// <summary>The security levels of a device application and how users log in.</summary>
    [Serializable]
    public class SecurityDescriptor
    {
        public enum AuthenticationTypes
        {
            None,
            Password,
            Account,
            DigitalAuthentication,
            RemoteLogin,
            // The names ToolKitApi uses for the same two types.
            PasswordBased = Password,
            AccountBased = Account,
        }

        public SecurityDescriptor(AuthenticationTypes servlinkAuthenticationType, IDictionary<int, string> securityLevels)
        {
            ServlinkAuthenticationType = servlinkAuthenticationType;
            SecurityLevels = securityLevels;
        }

        public AuthenticationTypes ServlinkAuthenticationType { get; }

        /// <summary>Level number to level name; null when the SID defines none.</summary>
        public IDictionary<int, string> SecurityLevels { get; }
    }

    /// <summary>XCP settings of a device application: busy retry delay and the seed-and-key library.</summary>
    [Serializable]
    public class XcpApplicationProtocolConfiguration
    {
        public TimeSpan MinBusyDelay { get; set; } = TimeSpan.FromMilliseconds(100);

        /// <summary>The seed-and-key library for this process (64- or 32-bit).</summary>
        public string SeedAndKeyFunctionDllPath
        {
            get => Environment.Is64BitProcess ? x64SeedAndKeyFunctionDllPath : x86SeedAndKeyFunctionDllPath;
        }

        public string x64SeedAndKeyFunctionDllPath { get; set; }

        public string x86SeedAndKeyFunctionDllPath { get; set; }

        public bool ContainsSecurityDllName => !string.IsNullOrEmpty(x64SeedAndKeyFunctionDllPath) || !string.IsNullOrEmpty(x86SeedAndKeyFunctionDllPath);
    }

    /// <summary>What a SID file list shows about one SID file.</summary>
    [Serializable]
    public class SidFileProperties
    {
        public ApplicationIdentifier Identifier { get; set; }

        public string Specification { get; set; }

        public string Description { get; set; }

        public string FileName { get; set; }

        public string Location { get; set; }

        public string SecurityDllPath { get; set; }
    }
}
