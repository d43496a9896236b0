using Obtanix.DataAccess;
using Obtanix.Settings;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// One side of the differences of a composite setting (an array, a lookup table, a logic
    /// manager or a structure) of two compared settings files: the setting's value in one file,
    /// whose parts that differ from the other file are highlighted.
    /// </summary>
    public abstract class ParameterDifferenceViewModel
    {
        protected ParameterDifferenceViewModel(string fileName)
        {
            TableTitle = fileName;
        }

        /// <summary>
        /// The name of the file the value is of.
        /// </summary>
        public string TableTitle { get; }

        /// <summary>
        /// Whether the two sides stand side by side (true) or one above the other.
        /// </summary>
        public virtual bool IsHorizontalOrientation => false;

        /// <summary>
        /// Highlights the parts of the value that differ from the same setting of the document.
        /// </summary>
        public abstract void HighlightDifferences(IParameterDocument parameterDocument);

        /// <summary>
        /// The view model of the setting's value in the file: structures by their fields, the other
        /// composite settings by their elements.
        /// </summary>
        public static ParameterDifferenceViewModel Build(IParameter parameter, SettingsFile file, string fileName)
        {
            if (parameter is StructureParameter structure)
            {
                return new StructureDifferenceViewModel(structure, fileName, file);
            }

            return new ElementsDifferenceViewModel(parameter, fileName);
        }
    }
}
