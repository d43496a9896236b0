using System;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// The view model of a login panel; the panel's owner disposes it when the panel closes.
    /// </summary>
    public interface ISecurityLoginViewModel : IDisposable
    {
    }
}
