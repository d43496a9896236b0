/*
 * Declares a validation rule with two settable flags, three read-only description strings and a
 * Validate method that returns a sequence of IValidationResult.
 */
using System.Collections.Generic;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public interface IToolValidationRule
    {
        bool IsSelected { get; set; }

        bool ShowResults { get; set; }

        string ShortDescription { get; }

        string Description { get; }

        string ExtendedDescription { get; }

        IEnumerable<IValidationResult> Validate();
    }
}
