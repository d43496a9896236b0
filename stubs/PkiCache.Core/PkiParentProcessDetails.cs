// Stand-in for PkiCache.Core.PkiParentProcessDetails (outside code, not served by any registry): the
// program on whose behalf a host key is approved, as Obtanix.Servlink/src/Tcp/ConnectionBuilder.cs
// builds it (name and version, and a second detail it leaves empty).
namespace PkiCache.Core
{
    public class PkiParentProcessDetails
    {
        public PkiParentProcessDetails(string name, string location)
        {
            Name = name;
            Location = location;
        }

        public string Name { get; }

        public string Location { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
