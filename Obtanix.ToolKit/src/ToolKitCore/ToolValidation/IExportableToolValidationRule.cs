/*
 * Declares a rule that turns validation results into rows of string arrays, together with a
 * separate export info text.
 */
using System.Collections.Generic;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public interface IExportableToolValidationRule
    {
        string ExportInfo { get; }

        IEnumerable<string[]> GetExportData(IEnumerable<IValidationResult> validationResults);
    }
}
