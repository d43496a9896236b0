using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Obtanix.DataAccess.Serialization;

namespace Obtanix.ToolKit.ToolOptions.Services
{
    /// <summary>
    /// Binds the type names written into options files (network and protocol properties, trend
    /// chart parts) by full name and assembly, and finds them again by full name among the loaded
    /// assemblies, whatever assembly version wrote the file.
    /// </summary>
    internal class KnownTypesBinder : ISerializationBinder
    {
        private readonly LegacySerializationBinderBase _typeFinder = new LegacySerializationBinderBase();

        public Type BindToType(string assemblyName, string typeName)
        {
            var type = _typeFinder.BindToType(assemblyName ?? string.Empty, typeName);
            if (type == null)
            {
                throw new JsonSerializationException($"Unknown type '{typeName}' in options file.");
            }
            return type;
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = serializedType.Assembly.GetName().Name;
            typeName = serializedType.FullName;
        }
    }
}
