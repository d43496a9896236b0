/*
 * Declares a disposable view with pages, a localized name, and a per-node check of whether sharing
 * is allowed.
 */
using System;
using System.Windows.Controls;

using Obtanix.Localize;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    public interface IView : IDisposable, IDeviceApplicationsProvider
    {
        PageCollection Pages { get; }

        LocalizedString Name { get; }


        bool IsDisposed { get; }

        bool AllowShare(Node sharedNode);
    }
}
