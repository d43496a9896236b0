/*
 * Holds a single validation warning's message text, fixed at construction.
 */
namespace Obtanix.ToolKitCore.ToolValidation
{
    public class ToolValidationWarning
    {
        public ToolValidationWarning(string message)
        {
            Message = message;
        }
        public string Message { get; }
    }
}
