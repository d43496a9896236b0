using System;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Names the localized text shown for an enumeration value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizeValueAttribute : Attribute
    {
        public LocalizeValueAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }
    }
}
