using System;

namespace Obtanix.ToolKitWpf.Connection
{
    /// <summary>
    /// Marks a property of a device row whether the multi-device grid makes a column for it
    /// (MultiDeviceNetworkDataGrid); a property without it gets one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AllowColumnAutoGenerationAttribute : Attribute
    {
        public AllowColumnAutoGenerationAttribute(bool allowColumnAutoGeneration)
        {
            AllowColumnAutoGeneration = allowColumnAutoGeneration;
        }

        public bool AllowColumnAutoGeneration { get; }
    }
}
