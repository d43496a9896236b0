/*
 * Declares a source that raises events when a ToolValidationWarning is added or removed, and
 * exposes one ToolValidationWarning property.
 */
using System;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public interface IToolValidationWarningsProvider
    {
        event Action<ToolValidationWarning> WarningAdded;

        event Action<ToolValidationWarning> WarningRemoved;

        ToolValidationWarning ToolValidationWarning { get; }
    }
}
