/*
 * Lists the columns by which data-grid rows can be sorted; each LocalizeValue key names the header
 * text shown for that choice.
 */
using System.ComponentModel;
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.Tool
{
    public enum DataGridRowsSortType
    {
        [LocalizeValue("IdentifierHeader")]
        Identifier,

        [LocalizeValue("UnitsHeader")]
        Units,

        [LocalizeValue("DescriptionHeader")]
        Description,

        [LocalizeValue("ParameterNameHeader")]
        ParameterName,

        [LocalizeValue("GroupNameHeader")]
        GroupName
    }
}
