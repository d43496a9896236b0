using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A component that writes the values of its parameters to an export, under the hierarchical
    /// name of where it stands.
    /// </summary>
    public interface IExportable
    {
        void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo);
    }
}
