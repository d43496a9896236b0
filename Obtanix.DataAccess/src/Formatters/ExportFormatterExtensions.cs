using Obtanix.DataAccess.Formatters;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Shorthands for exporting values that have no units.
    /// </summary>
    public static class ExportFormatterExtensions
    {
        /// <summary>
        /// A basic parameter whose value carries no units (a state, a date, a text).
        /// </summary>
        public static void RenderBasicParameter(this IExportFormatter formatter, ParameterName name, string value)
        {
            formatter.RenderBasicParameter(name, value, string.Empty);
        }
    }
}
