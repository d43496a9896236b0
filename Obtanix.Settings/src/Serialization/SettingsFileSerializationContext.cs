/*
 * Serialization context for settings files that chooses the serialization engine from the file's
 * version.
 */
using Obtanix.DataAccess.Serialization;
using Obtanix.DataSerialization;

namespace Obtanix.Settings.Serialization
{
    public class SettingsFileSerializationContext : DocumentSerializationContext, ISerializationEngineTypeProvider
    {

        public SettingsFileSerializationContext(int version) : base(version)
        {
        }

        public SerializationEngineType EngineType
        {
            get
            {
                // The threshold is 25: version 24 gives PreM4568, while 25 and above give
                // M4568Plus.
                if (this.Version < 25)
                {
                    return SerializationEngineType.PreM4568;
                }

                return SerializationEngineType.M4568Plus;
            }
        }
    }
}
