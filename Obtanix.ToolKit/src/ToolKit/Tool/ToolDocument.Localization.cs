using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obtanix.Localize;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    public partial class ToolDocument
    {
        /// <summary>
        /// Gives every localizable text of the tool the index the localization add-in has for it.
        /// </summary>
        public void SetLocalizationIndices()
        {
            foreach (var localizable in Localizables)
            {
                localizable.AssignLocalizationIndices();
            }
        }

        /// <summary>
        /// Writes the tool's resource files (one per locale of the add-in) into the directory,
        /// with the texts of every localization index the tool uses.
        /// </summary>
        public void CreateLocalizations(DirectoryInfo directory)
        {
            var indices = new HashSet<string>();
            foreach (var localizable in Localizables)
            {
                localizable.AddLocalizationIndicesTo(indices);
            }
            LocalizationProvider.ResourcesFolder = directory;
            LocalizationProvider.CreateLocalizations(indices);
        }

        /// <summary>
        /// The localizable nodes of the views and the home page, each once.
        /// </summary>
        private IEnumerable<ILocalizable> Localizables => AllViews.Cast<Node>()
            .Concat(new Node[] { _toolHomePage }.Where(homePage => homePage != null))
            .SelectMany(node => node.GetAllNodesInGraph())
            .OfType<ILocalizable>()
            .Distinct()
            .ToList();
    }
}
