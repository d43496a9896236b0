/*
 * SwitchablePanelView is a canvas container that overlays a 16x16 status icon on its content.
 * Whenever its DataContext changes, it rebinds its size, canvas position, Status and the icon's
 * visibility and tooltip to a SwitchablePanelViewModel. A Status change runs a dependency-property
 * callback that maps the ParameterStatus to an Error, Lock or empty icon. ChildElements hides that
 * icon from callers. The automation peer is created once, cached and dropped on Dispose. A
 * separate type descriptor lists the behavior, data, location and size properties of a
 * SwitchablePanelViewDescriptor in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Converters;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.Tool
{
    public class SwitchablePanelView : CanvasContainerView
    {
        #region StatusProperty

        /// <summary>
        /// StatusChanged is registered as the change callback, so every new Status value
        /// immediately swaps the icon shown by _statusImage.
        /// </summary>
        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(ParameterStatus), typeof(SwitchablePanelView), new PropertyMetadata(StatusChanged));

        #endregion

        #region Fields

        /// <summary>
        /// The icon is added to Children alongside the panel content, which is why ChildElements
        /// filters it out again.
        /// </summary>
        private readonly StatusImageContentControl _statusImage;
        /// <summary>
        /// Holds the peer built by OnCreateAutomationPeer so that repeated requests return the same
        /// instance; Dispose sets it back to null.
        /// </summary>
        private SwitchablePanelViewAutomationPeer _automationPeer;

        #endregion

        #region Constructors

        public SwitchablePanelView(WpfPresentationFactoryBase presentationFactory, IServiceProvider serviceProvider, IUserInteraction userInteraction)
            : base(presentationFactory, serviceProvider, userInteraction)
        {
            // Bindings are set up in the DataContextChanged handler rather than here, because the
            // view model arrives after construction and may later be replaced.
            DataContextChanged += SwitchablePanelView_DataContextChanged;

            // The icon starts empty and does not take keyboard focus, so it does not compete with
            // the panel's content for focus.
            _statusImage = new StatusImageContentControl { Width = 16, Height = 16, Focusable = false, Image = StatusImage.None };
            Children.Add(_statusImage);
            // Clipping keeps children that are placed beyond the panel's Width and Height from
            // drawing outside it.
            ClipToBounds = true;
        }

        #endregion

        #region Properties

        public ParameterStatus Status
        {
            get { return (ParameterStatus)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        #endregion

        #region IDisposable implementation

        public override void Dispose()
        {
            // Unhooks the handler and clears the bindings first, so later DataContext or
            // view-model changes no longer reach this view during teardown.
            DataContextChanged -= SwitchablePanelView_DataContextChanged;
            BindingOperations.ClearAllBindings(this);

            // Drops the cached peer; a later OnCreateAutomationPeer call would build a new one.
            _automationPeer = null;
            base.Dispose();
        }

        #endregion

        #region Event Handling

        private static void StatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The as-cast and null check make the callback ignore any object that is not a
            // SwitchablePanelView.
            SwitchablePanelView view = d as SwitchablePanelView;

            if (view != null)
            {
                // For example, Timeout shows Error, ParameterLocked shows Lock, and any other
                // value, including ones not named here, resets the icon to None.
                ParameterStatus parameterStatus = (ParameterStatus)e.NewValue;

                // Default to none.
                if (parameterStatus == ParameterStatus.BadData
                    || parameterStatus == ParameterStatus.CommunicationFailure
                    || parameterStatus == ParameterStatus.Timeout)
                {
                    view._statusImage.Image = StatusImage.Error;
                }
                else if (parameterStatus == ParameterStatus.ParameterLocked)
                {
                    view._statusImage.Image = StatusImage.Lock;
                }
                else
                {
                    view._statusImage.Image = StatusImage.None;
                }
            }
        }

        /// <summary>
        /// When the data context changes, make sure all the bindings are hooked up correctly.
        /// </summary>
        private void SwitchablePanelView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Removes the bindings to any previous view model first, so the view is never bound to
            // two sources; if the new context is not a SwitchablePanelViewModel, the view stays
            // unbound.
            BindingOperations.ClearAllBindings(this);
            SwitchablePanelViewModel switchablePanelViewModel = e.NewValue as SwitchablePanelViewModel;

            if (switchablePanelViewModel != null)
            {
                // Two-Way Bind Width and Height
                SetBinding(WidthProperty, new Binding("Width") { Source = switchablePanelViewModel, Mode = BindingMode.TwoWay });
                // Two-way mode also sends changes to the view's size back into the view model.
                SetBinding(HeightProperty, new Binding("Height") { Source = switchablePanelViewModel, Mode = BindingMode.TwoWay });

                // Two-Way Bind Top and Left.
                SetBinding(Canvas.TopProperty, new Binding("Top") { Source = switchablePanelViewModel, Mode = BindingMode.TwoWay });
                // Canvas.Top and Canvas.Left are attached properties read by the parent Canvas, so
                // these bindings position the panel and report moves back to the view model.
                SetBinding(Canvas.LeftProperty, new Binding("Left") { Source = switchablePanelViewModel, Mode = BindingMode.TwoWay });

                // Unlike the bindings above, this one has no explicit Source and resolves against
                // the inherited DataContext; each update then flows through StatusChanged.
                SetBinding(StatusProperty, "Status");
                Binding visibilityBinding = new Binding("IsDesigning") { Converter = new BooleanTrueToVisibilityCollapsedConverter() };
                // The icon also inherits the DataContext, and its Visibility follows IsDesigning
                // through the converter.
                _statusImage.SetBinding(VisibilityProperty, visibilityBinding);
                Binding errorBinding = new Binding("Error");
                // The icon's tooltip shows the view model's Error text.
                _statusImage.SetBinding(ToolTipProperty, errorBinding);
            }
        }

        #endregion

        #region Overridden Methods

        public override IEnumerable<FrameworkElement> ChildElements
        {
            // Where is evaluated lazily, so the result reflects Children at the time it is
            // enumerated and never includes the status icon.
            get { return Children.Cast<FrameworkElement>().Where(child => !ReferenceEquals(child, _statusImage)); }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // If WPF asks for a peer more than once, it gets the same cached instance until
            // Dispose clears it.
            if (_automationPeer == null)
            {
                _automationPeer = new SwitchablePanelViewAutomationPeer(this);
            }
            return _automationPeer;
        }

        #endregion
    }

    // Define automation peer
    internal class SwitchablePanelViewAutomationPeer : FrameworkElementAutomationPeer
    {
        #region Fields

        private readonly SwitchablePanelView _owner;

        #endregion

        #region Constructors

        // Constructor
        public SwitchablePanelViewAutomationPeer(SwitchablePanelView owner)
            : base(owner)
        {
            _owner = owner;
            // Every peer gives its owner the same constant AutomationId, so all such panels appear
            // under "SwitchablePanel" in UI automation.
            AutomationProperties.SetAutomationId(_owner, "SwitchablePanel");
        }

        #endregion
    }

    [SuppressMessage("Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "The class is instantiated using reflection.")]
    internal class SwitchablePanelViewTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        #region Constructors

        [SuppressMessage("Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Calling GetPropertyDescriptors Function. It does not call an overridable property.")]
        public SwitchablePanelViewTypeDescriptor(SwitchablePanelViewDescriptor descriptor)
        {
            // All three mappings must exist before GetPropertyDescriptors runs, because it looks
            // up their display names.
            AddPropertyNameMapping("DefaultPanel", "DefaultPanel");
            AddPropertyNameMapping("ActivePanel", "ActivePanel");
            AddPropertyNameMapping("PanelMapping", "PanelMapping");

            InitializePropertyDescriptors(GetPropertyDescriptors(descriptor));
        }

        #endregion

        #region Methods

        private System.ComponentModel.PropertyDescriptorCollection GetPropertyDescriptors(SwitchablePanelViewDescriptor descriptor)
        {
            // The order in which descriptors are added is the order in the returned collection:
            // behavior, then data, then location and size.
            System.Collections.Generic.List<System.ComponentModel.PropertyDescriptor> descriptorList = new System.Collections.Generic.List<System.ComponentModel.PropertyDescriptor>();

            // Behavior Properties
            descriptorList.Add(CreateUpdateContinuouslyPropertyDescriptor(typeof(SwitchablePanelViewDescriptor)));
            descriptorList.Add(CreateUpdatePriorityPropertyDescriptor(typeof(SwitchablePanelViewDescriptor)));

            // Behavior Properties
            descriptorList.Add(CreatePropertyDescriptorCustomEditor(typeof(SwitchablePanelViewDescriptor),
                typeof(SwitchablePanel),
                typeof(ToolDesigner.PropertyEditors.SwitchablePanelEditor),
                typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor),
                BehaviorCategoryName,
                "DefaultPanel",
                GetDisplayablePropertyName("DefaultPanel"),
                "The panel that will be displayed until the first connection.",
                null,
                false,
                false));

            // ActivePanel uses the same SwitchablePanel type and editor as DefaultPanel; only its
            // name and description differ.
            descriptorList.Add(CreatePropertyDescriptorCustomEditor(typeof(SwitchablePanelViewDescriptor),
                typeof(SwitchablePanel),
                typeof(ToolDesigner.PropertyEditors.SwitchablePanelEditor),
                typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor),
                BehaviorCategoryName,
                "ActivePanel",
                GetDisplayablePropertyName("ActivePanel"),
                "The panel that is currently active.",
                null,
                false,
                false));

            // Data Properties.
            descriptorList.Add(CreateDevicePropertyDescriptor(typeof(SwitchablePanelViewDescriptor)));
            descriptorList.Add(CreateParameterNamePropertyDescriptor(typeof(SwitchablePanelViewDescriptor)));

            // PanelMapping is a dictionary from string keys to panels, edited with
            // SwitchablePanelMappingEditor and filed under the data category next to the device
            // and parameter name.
            descriptorList.Add(CreatePropertyDescriptorCustomEditor(typeof(SwitchablePanelViewDescriptor),
                typeof(Dictionary<string, SwitchablePanel>),
                typeof(ToolDesigner.PropertyEditors.SwitchablePanelMappingEditor),
                typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor),
                DataCategoryName,
                "PanelMapping",
                GetDisplayablePropertyName("PanelMapping"),
                "The enumeration to panel mappings.",
                null,
                false,
                false));

            // Location and Size Properties.
            descriptorList.Add(CreateLocationPropertyDescriptor(typeof(SwitchablePanelViewDescriptor)));
            descriptorList.Add(CreateSizePropertyDescriptor(typeof(SwitchablePanelViewDescriptor)));

            // The array copy fixes the collection to the ten descriptors added above.
            return new System.ComponentModel.PropertyDescriptorCollection(descriptorList.ToArray());
        }

        #endregion
    }
}
