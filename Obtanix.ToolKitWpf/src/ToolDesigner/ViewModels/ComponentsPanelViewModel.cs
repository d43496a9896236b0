using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolDesigner.ParameterTree;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ToolDesigner.ParameterTree;

namespace Obtanix.ToolKitWpf.ToolDesigner.ViewModels
{
    /// <summary>
    /// The components tab of the design tools: the components that need no parameter (label,
    /// navigation button, image, offline editor button, run button, X-Y chart, buffered editing
    /// panel), and the parameters of the selected device of the view being designed, as a tree by
    /// the parts of their names. A parameter (or a folder of them) dragged from the tree onto a page
    /// becomes its default components; a component dragged from the list becomes that component.
    /// </summary>
    public class ComponentsPanelViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly ToolDocument _toolDocument;
        private readonly IServiceProvider _serviceProvider;
        private BaseView _view;
        private DeviceName _selectedDevice;

        public ComponentsPanelViewModel(ToolDocument toolDocument, IServiceProvider serviceProvider)
        {
            _toolDocument = toolDocument;
            _serviceProvider = serviceProvider;
            ParameterTree = new ObservableCollection<TreeNode>();
            Components = new ObservableCollection<ComponentListItemViewModel>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The view being designed; the devices and parameters are those of its SID maps.
        /// </summary>
        public BaseView View
        {
            get => _view;
            set
            {
                if (_view == value)
                {
                    return;
                }
                if (_view != null)
                {
                    _view.ToolDeviceToSidSpecificationsMaps.Changed -= DevicesChanged;
                }
                _view = value;
                if (_view != null)
                {
                    _view.ToolDeviceToSidSpecificationsMaps.Changed += DevicesChanged;
                }
                SignalPropertyChanged(nameof(View));
                DevicesChanged();
            }
        }

        /// <summary>
        /// The devices of the view.
        /// </summary>
        public IList<DeviceName> Devices => _view?.ToolDeviceToSidSpecificationsMaps.Select(map => map.Name).ToList() ?? new List<DeviceName>();

        /// <summary>
        /// The device whose parameters the tree shows.
        /// </summary>
        public DeviceName SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                _selectedDevice = value;
                SignalPropertyChanged(nameof(SelectedDevice));
                BuildParameterTree();
            }
        }

        /// <summary>
        /// The top level of the parameter tree.
        /// </summary>
        public ObservableCollection<TreeNode> ParameterTree { get; }

        public ObservableCollection<ComponentListItemViewModel> Components { get; }

        public void Dispose()
        {
            View = null;
        }

        private void DevicesChanged()
        {
            SignalPropertyChanged(nameof(Devices));
            BuildComponents();
            var devices = Devices;
            SelectedDevice = devices.Contains(_selectedDevice) ? _selectedDevice : devices.FirstOrDefault();
        }

        /// <summary>
        /// The offline editor button is offered while the view has a device to edit the settings of.
        /// </summary>
        private void BuildComponents()
        {
            Components.Clear();
            if (_view == null)
            {
                return;
            }
            Components.Add(new ComponentListItemViewModel("Label", "LabelTreeXAML", new ToolLabelDescriptor()));
            Components.Add(new ComponentListItemViewModel("Navigation Button", "NavigationButtonTreeXAML", new NavigationButtonDescriptor()));
            Components.Add(new ComponentListItemViewModel("Static Image", "ImageTreeXAML", new StaticImageDescriptor()));
            var firstDevice = Devices.FirstOrDefault();
            if (firstDevice != null)
            {
                Components.Add(new ComponentListItemViewModel("Offline Editor Button", "OfflineEditorButtonTreeXAML", new OfflineEditorButtonDescriptor(firstDevice)));
            }
            Components.Add(new ComponentListItemViewModel("Run Button", "RunButtonTreeXAML", new RunButtonDescriptor()));
            Components.Add(new ComponentListItemViewModel("X-Y Chart", "XYChartTreeXAML", new XYChartViewDescriptor(_serviceProvider)));
            Components.Add(new ComponentListItemViewModel("Buffered Editing Panel", "BufferedEditingPanelTreeXAML", new BufferedEditingViewDescriptor()));
        }

        /// <summary>
        /// Each visible parameter of the selected device under the folders of its name's parts
        /// (a parameter no node is made for is left out).
        /// </summary>
        private void BuildParameterTree()
        {
            ParameterTree.Clear();
            var maps = _view?.ToolDeviceToSidSpecificationsMaps;
            var parameters = maps?[_selectedDevice]?.DefaultSidDescriptionToSidDocumentMap?.VisibleParameters;
            if (parameters == null)
            {
                return;
            }
            var folderFactory = new ComponentBuildingFolderTreeNodeFactory(_view);
            foreach (var parameterDescriptor in parameters.OrderBy(parameter => parameter.Name.ToString(), StringComparer.CurrentCultureIgnoreCase))
            {
                var parts = parameterDescriptor.Name.ToString().Split('.');
                TreeNode parent = null;
                var level = ParameterTree;
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    var folder = level.FirstOrDefault(node => node is ComponentBuildingFolderTreeNode && node.Name == parts[i]);
                    if (folder == null)
                    {
                        folder = folderFactory.Build(parts[i], parent);
                        level.Add(folder);
                    }
                    parent = folder;
                    level = folder.Nodes;
                }
                var leafFactory = new WpfComponentBuildingTreeNodeFactory(parameterDescriptor, new ToolParameterName(_selectedDevice, parameterDescriptor.Name), maps, _serviceProvider);
                var leaf = leafFactory.Build(parts[parts.Length - 1], parent);
                if (leaf != null)
                {
                    level.Add(leaf);
                }
            }
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
