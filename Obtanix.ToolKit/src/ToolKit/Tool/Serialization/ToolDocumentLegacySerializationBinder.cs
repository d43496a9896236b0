using System;
using Obtanix.DataAccess.Serialization;

namespace Obtanix.ToolKit.Tool.Serialization
{
    /// <summary>
    /// Reads binary tool files: each stored type is found by its full name among the loaded
    /// assemblies, whatever assembly version wrote it, except the format classes of older files,
    /// which are read through their converters (the number format of files up to version 13, the
    /// event status commands of files up to version 47).
    /// </summary>
    internal class ToolDocumentLegacySerializationBinder : LegacySerializationBinderBase
    {
        internal const string Version13FormatClassName = "Obtanix.ToolKit.Tool.FormatClass";
        internal const string Version47FormatClassName = "Obtanix.ToolKit.Tool.EventStatusControl.FormatClass";

        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == Version13FormatClassName)
            {
                return typeof(Version13FormatClassConverter);
            }
            if (typeName == Version47FormatClassName)
            {
                return typeof(Version47FormatClassConverter);
            }
            return base.BindToType(assemblyName, typeName);
        }
    }
}
