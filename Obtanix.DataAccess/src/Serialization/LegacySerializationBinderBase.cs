using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Obtanix.DataAccess.Serialization
{
    /// <summary>
    /// Base of the binders that read files written by older versions: a type is looked up by
    /// its full name in the loaded assemblies, whatever assembly (and version) the file names.
    /// Derived binders map renamed types first.
    /// </summary>
    public partial class LegacySerializationBinderBase : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = null;
            try
            {
                type = Type.GetType(typeName + ", " + assemblyName, false);
            }
            catch (Exception e) when (e is System.IO.FileLoadException || e is BadImageFormatException)
            {
            }
            if (type != null)
            {
                return type;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName, false);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
    }
}
