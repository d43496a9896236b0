/*
 * Declares what a validation result carries: its rule's Type, a navigation flag and object,
 * display and group names, a message, an image resource key and untyped custom data. The message
 * is the only settable member.
 */
using System;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public interface IValidationResult
    {
        Type RuleType { get; }

        bool CanNavigate { get; }

        object NavigationObject { get; }

        string DisplayName { get; }

        string FullStackDisplayName { get; }

        string GroupName { get; }

        string MainGroupName { get; }

        string ValidationMessage { get; set; }

        string ImageResourceKey { get; }

        object CustomData { get; }
    }
}
