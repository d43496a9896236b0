using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Obtanix.SidBuilder
{
    /// <summary>
    /// The services a type editor asks of the site of the property grid that shows it. On Windows
    /// the grid hands the editor a provider that reaches the grid's site. Mono's grid hands it one
    /// that holds only its editor service, so there the site is found through the grid that the
    /// editor service belongs to.
    /// </summary>
    internal static class PropertyGridServices
    {
        public static object GetService(IServiceProvider provider, Type serviceType)
        {
            object service = provider.GetService(serviceType);
            for (Control control = provider.GetService(typeof(IWindowsFormsEditorService)) as Control; service == null && control != null; control = control.Parent)
            {
                if (control is PropertyGrid && control.Site != null)
                    service = control.Site.GetService(serviceType);
            }
            return service;
        }
    }
}
