using System.Globalization;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
    public partial class SettingsView
    {
        /// <summary>
        /// The page list of the editor that shows this view, while one does; never saved.
        /// </summary>
        public PagesViewModel PagesViewModel { get; set; }

        /// <summary>
        /// Writes the settings shown on the view's pages, page by page in page order: on each
        /// page the exportable controls in location order, named under the page's name.
        /// </summary>
        public void Export(IParameterDocument parameterDocument, IExportFormatter formatter)
        {
            foreach (var page in PageContainers.Pages)
            {
                var exportables = page.Children.OfType<IControlDescriptor>().Where(control => control is IExportable).ToList();
                exportables.Sort(new ControlDescriptorLocationComparer());
                foreach (var exportable in exportables)
                {
                    ((IExportable)exportable).Export(parameterDocument, new ParameterName(new[] { page.Name.ToString() }), formatter, CultureInfo.CurrentCulture);
                }
            }
        }
    }
}
