/*
 * Shows the controls of one panel out of several and switches to another panel whenever the choice
 * changes. ShownPanel works out which panel that is, and ShowPanel hands it to the
 * ContainerNodeChildren held in _children, then signals the change. ShowPanel is reached from four
 * places: the IsDesigning setter, a new or unassigned parameter, and descriptor changes to the
 * active panel, default panel or mapping. The child and container-node events of _children are
 * re-raised as this view model's own events. Width, Height, Left and Top read and write the
 * descriptor's Size and Location directly.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// View model of a switchable panel view: shows the controls of one of its panels, the one the
    /// descriptor maps the parameter's value to (the default panel until there is a value). While
    /// the tool is designed it shows the panel being designed (the descriptor's active panel).
    /// The view's size and place are the descriptor's.
    /// </summary>
    public class SwitchablePanelViewModel : SingleParameterComponentViewModel, IContainerViewModel
    {
        /// <summary>
        /// Supplies the panels, size, location and help information; ShownPanel reads it on every
        /// evaluation.
        /// </summary>
        private readonly SwitchablePanelViewDescriptor _descriptor;
        /// <summary>
        /// Holds the controls of the panel now shown. ShowPanel switches it and Dispose releases
        /// it.
        /// </summary>
        private readonly ContainerNodeChildren _children;
        /// <summary>
        /// Stays false until set, so a new view model picks its panel from the parameter value.
        /// </summary>
        private bool _isDesigning;

        public SwitchablePanelViewModel(SwitchablePanelViewDescriptor descriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider, null)
        {
            // Must be assigned before the next line, because ShownPanel reads _descriptor to pick
            // the starting panel.
            _descriptor = descriptor;
            _children = new ContainerNodeChildren(ShownPanel);
            // The lambdas look up this model's events when they fire, so handlers added later
            // still receive the forwarded calls.
            _children.ContainerNodeChanged += node => ContainerNodeChanged?.Invoke(node);
            _children.ContainerNodeLoaded += node => ContainerNodeLoaded?.Invoke(node);
            // Runs only after _children exists and its events are forwarded.
            Initialize();
        }

        public event Action<IControlDescriptor> ChildAdded
        {
            // Adding a handler goes through a method of _children rather than a plain event
            // subscription.
            add { _children.AddChildAddedHandler(value); }
            remove { _children.RemoveChildAddedHandler(value); }
        }

        public event Action<IControlDescriptor> ChildRemoved
        {
            add { _children.ChildRemoved += value; }
            remove { _children.ChildRemoved -= value; }
        }

        public event Action<IToolGraphNode> ContainerNodeChanged;

        public event Action<IToolGraphNode> ContainerNodeLoaded;

        /// <summary>
        /// True while the tool is designed: the panel shown is then the one being designed.
        /// </summary>
        public bool IsDesigning
        {
            get { return _isDesigning; }
            set
            {
                // Repeating the current value returns early, so there is no extra notification and
                // no panel switch.
                if (_isDesigning == value)
                {
                    return;
                }
                _isDesigning = value;
                SignalPropertyChanged(nameof(IsDesigning));
                // Switching designing on or off changes which rule ShownPanel uses, from the
                // mapped panel to the descriptor's active panel and back.
                ShowPanel();
            }
        }

        /// <summary>
        /// The panel whose controls are shown.
        /// </summary>
        public SwitchablePanel ShownPanel =>
            _isDesigning ? _descriptor.ActivePanel : ParameterValue == null ? _descriptor.DefaultPanel : _descriptor.GetPanel(ParameterValue);

        public IToolGraphNode ContainerNode => _children.Node;

        public bool LoadingContainerNode => _children.Loading;

        /// <summary>
        /// Returns -1 when the service provider has no ILayoutVersionProvider.
        /// </summary>
        public int LayoutVersion => GetService(typeof(ILayoutVersionProvider)) is ILayoutVersionProvider layoutVersionProvider ? layoutVersionProvider.LayoutVersion : -1;

        public ParameterDocumentUserRegistry ParameterDocumentUserRegistry => Registry;

        ParameterDocumentUserRegistry.PollingGroupProviderDelegate IContainerViewModel.PollingGroupProvider => PollingGroupProvider;

        public double Width
        {
            get { return _descriptor.Size.Width; }
            // Builds a new size that keeps the current height. Height, Left and Top follow the
            // same pattern.
            set { _descriptor.Size = new SerializableSize(value, _descriptor.Size.Height); }
        }

        public double Height
        {
            get { return _descriptor.Size.Height; }
            set { _descriptor.Size = new SerializableSize(_descriptor.Size.Width, value); }
        }

        public double Left
        {
            get { return _descriptor.Location.X; }
            set { _descriptor.Location = new SerializablePoint(value, _descriptor.Location.Y); }
        }

        public double Top
        {
            get { return _descriptor.Location.Y; }
            set { _descriptor.Location = new SerializablePoint(_descriptor.Location.X, value); }
        }

        /// <summary>
        /// The panel never writes its parameter.
        /// </summary>
        public override bool ReadOnly => true;

        public override void Dispose()
        {
            // Children are released before the base, and ShowPanel checks IsDisposed so it does
            // nothing after this.
            _children.Dispose();
            base.Dispose();
        }

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            // The panel is picked again only after the base has handled the new parameter.
            base.SetValue(parameter);
            ShowPanel();
        }

        protected override void ParameterUnassigned()
        {
            // The base is not called here; the shown panel is simply worked out again.
            ShowPanel();
        }

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            // Returns no help view model when there is no help information. The lambda reads the
            // descriptor each time it runs, so a later switch of UseSidDescription or of the
            // parameter is picked up.
            return _descriptor.HelpInformation == null
                ? null
                : new HelpInformationDescriptorViewModel(_descriptor.HelpInformation, ServiceProvider,
                    () => _descriptor.HelpInformation.UseSidDescription
                        ? _descriptor.HelpInformation.GetSidDescription(Parameter?.Descriptor?.Description)
                        : _descriptor.HelpInformation.Description);
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            // Size and Location changes each raise both derived coordinates; any other property
            // name falls through with no effect here.
            switch (e.PropertyName)
            {
                case nameof(SwitchablePanelViewDescriptor.Size):
                    SignalPropertyChanged(nameof(Width));
                    SignalPropertyChanged(nameof(Height));
                    break;
                case nameof(SwitchablePanelViewDescriptor.Location):
                    SignalPropertyChanged(nameof(Left));
                    SignalPropertyChanged(nameof(Top));
                    break;
                // Any of these three changes can alter what ShownPanel returns.
                case nameof(SwitchablePanelViewDescriptor.ActivePanel):
                case nameof(SwitchablePanelViewDescriptor.DefaultPanel):
                case nameof(SwitchablePanelViewDescriptor.PanelMapping):
                    ShowPanel();
                    break;
            }
        }

        private void ShowPanel()
        {
            // _children stays null until the constructor assigns it. Calls made before that, or
            // after disposal, change nothing.
            if (IsDisposed || _children == null)
            {
                return;
            }
            _children.Switch(ShownPanel);
            SignalPropertyChanged(nameof(ShownPanel));
        }
    }
}
