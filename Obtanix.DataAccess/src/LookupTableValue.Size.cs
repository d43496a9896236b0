using System.Linq;

namespace Obtanix.DataAccess
{
    public partial class LookupTableValue
    {
        /// <summary>True when both tables have as many arrays, each of the same size.</summary>
        public bool SizeEquals(LookupTableValue other)
        {
            return other != null && Arrays.Length == other.Arrays.Length
                && Arrays.Zip(other.Arrays, (a, b) => a.Size == b.Size).All(same => same);
        }
    }
}
