using System;
using Obtanix.Sid;

namespace Obtanix.Settings
{
    internal static class AccessTypeFunctions
    {
        /// <summary>
        /// The type that an access type written by the given assembly is read as: every version
        /// wrote the members of today's AccessType.
        /// </summary>
        public static Type GetAccessType(string assemblyName)
        {
            return typeof(AccessType);
        }
    }
}
