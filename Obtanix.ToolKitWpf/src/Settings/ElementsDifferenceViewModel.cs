using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.DataAccess;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// The value of an array, a lookup table or a logic manager of a compared settings file, as
    /// rows of elements (an array is one row; a lookup table a row for each index array and one
    /// for its output; a logic manager one element): an element is highlighted when the other
    /// file's element at its place differs, or the other file has none there.
    /// </summary>
    public class ElementsDifferenceViewModel : ParameterDifferenceViewModel
    {
        private readonly IParameter _parameter;

        public ElementsDifferenceViewModel(IParameter parameter, string fileName) : base(fileName)
        {
            _parameter = parameter;
            Rows = GetRows(parameter)
                .Select(row => new ElementsRowViewModel(row.Key, row.Value))
                .ToList();
        }

        public IList<ElementsRowViewModel> Rows { get; }

        public override void HighlightDifferences(IParameterDocument parameterDocument)
        {
            var other = (parameterDocument as ISettingsFile)?.GetIParameter(_parameter.Name);
            var otherRows = other == null ? new List<KeyValuePair<string, string[]>>() : GetRows(other);
            for (int rowIndex = 0; rowIndex < Rows.Count; rowIndex++)
            {
                var otherElements = rowIndex < otherRows.Count ? otherRows[rowIndex].Value : new string[0];
                var cells = Rows[rowIndex].Elements;
                for (int index = 0; index < cells.Count; index++)
                {
                    cells[index].IsHighlighted = index >= otherElements.Length || otherElements[index] != cells[index].Value;
                }
            }
        }

        /// <summary>
        /// The rows of elements of the value, by the name of each row.
        /// </summary>
        private static List<KeyValuePair<string, string[]>> GetRows(IParameter parameter)
        {
            switch (parameter)
            {
                case LookupTableParameter lookupTable:
                    return lookupTable.IndexArrays.Concat(new[] { lookupTable.OutputArray })
                        .Select(array => new KeyValuePair<string, string[]>(array.Name.LastSubName, Elements(array)))
                        .ToList();
                case IArrayParameter array:
                    return new List<KeyValuePair<string, string[]>> { new KeyValuePair<string, string[]>(array.Name.LastSubName, Elements(array)) };
                case ILogicManagerParameter logicManager:
                    return new List<KeyValuePair<string, string[]>>
                    {
                        new KeyValuePair<string, string[]>(logicManager.Name.LastSubName, new[] { logicManager.Value?.ToString() ?? string.Empty })
                    };
                default:
                    return new List<KeyValuePair<string, string[]>>();
            }
        }

        private static string[] Elements(IArrayParameter array)
        {
            var elements = new string[array.Size];
            for (uint index = 0; index < array.Size; index++)
            {
                elements[index] = array.GetElementValue(index)?.ToString() ?? string.Empty;
            }
            return elements;
        }
    }
}
