using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// The dialog that maps the values of a switchable panel's parameter to the panels shown for
    /// them: one row per value, each naming one of the panels the descriptor offers (or none).
    /// </summary>
    public class SwitchablePanelMappingEditorViewModel
    {
        public SwitchablePanelMappingEditorViewModel(Dictionary<string, SwitchablePanel> panelMapping, ISwitchablePanelsProvider switchablePanelsProvider, string parameterName)
        {
            ParameterName = parameterName;
            Panels = switchablePanelsProvider?.Panels.ToList() ?? panelMapping.Values.Where(panel => panel != null).Distinct().ToList();
            Mappings = new ObservableCollection<Mapping>(panelMapping.Select(pair => new Mapping(pair.Key, pair.Value)));
        }

        public string ParameterName { get; }

        /// <summary>
        /// The panels a value can be mapped to.
        /// </summary>
        public IList<SwitchablePanel> Panels { get; }

        public ObservableCollection<Mapping> Mappings { get; }

        /// <summary>
        /// The mapping as edited.
        /// </summary>
        public Dictionary<string, SwitchablePanel> PanelMapping => Mappings.ToDictionary(mapping => mapping.Value, mapping => mapping.Panel);

        /// <summary>
        /// One value of the parameter and the panel shown for it.
        /// </summary>
        public class Mapping
        {
            public Mapping(string value, SwitchablePanel panel)
            {
                Value = value;
                Panel = panel;
            }

            public string Value { get; }

            public SwitchablePanel Panel { get; set; }
        }
    }
}
