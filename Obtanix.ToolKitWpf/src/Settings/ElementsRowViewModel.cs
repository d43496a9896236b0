using System.Collections.Generic;
using System.Linq;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// A named row of elements of a compared setting.
    /// </summary>
    public class ElementsRowViewModel
    {
        public ElementsRowViewModel(string name, IEnumerable<string> elements)
        {
            Name = name;
            Elements = elements.Select(element => new ElementDifferenceViewModel(element)).ToList();
        }

        public string Name { get; }

        public IList<ElementDifferenceViewModel> Elements { get; }
    }
}
