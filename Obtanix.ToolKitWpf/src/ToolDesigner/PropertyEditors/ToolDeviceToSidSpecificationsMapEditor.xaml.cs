/*
 * Property grid category editor for a view's device-to-SID specification maps. DataContextChanged
 * takes the first child property model and the design tools view model from the new context.
 * Loaded then builds a ToolDeviceToSidSpecificationsMapsViewModel from that property's value, and
 * Unloaded disposes it. Loaded therefore depends on DataContextChanged having run first, and each
 * load creates a new view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Tool;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Interaction logic for ToolDeviceToSidSpecificationsMapEditor.xaml
    /// </summary>
    public partial class ToolDeviceToSidSpecificationsMapEditor : UserControl
    {
        // Constants
        public static readonly DependencyProperty ToolDeviceToSidSpecificationsMapsViewModelProperty = DependencyProperty.Register("ToolDeviceToSidSpecificationsMapsViewModel", typeof(ToolDeviceToSidSpecificationsMapsViewModel), typeof(ToolDeviceToSidSpecificationsMapEditor));

        // Fields
        private DesignToolsViewModel _designToolsViewModel;
        /// <summary>
        /// Set in the DataContextChanged handler and read in OnLoaded.
        /// </summary>
        private IPropertyModel _propertyModel;

        // Methods
        public ToolDeviceToSidSpecificationsMapEditor()
        {
            InitializeComponent();
            // Registered in this order only for wiring; the events themselves fire in the order
            // WPF raises them.
            this.DataContextChanged += ToolDeviceSidSpecificationsEditor_DataContextChanged;
            this.Unloaded += OnUnloaded;
            this.Loaded += OnLoaded;
        }

        public ToolDeviceToSidSpecificationsMapsViewModel ToolDeviceToSidSpecificationsMapsViewModel
        {
            get
            {
                return (ToolDeviceToSidSpecificationsMapsViewModel)GetValue(ToolDeviceToSidSpecificationsMapsViewModelProperty);
            }

            set
            {
                SetValue(ToolDeviceToSidSpecificationsMapsViewModelProperty, value);
            }
        }

        private void ToolDeviceSidSpecificationsEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext == null)
            {
                // A null context, for example on detach, leaves the previously captured models in
                // place.
                return;
            }

            // Expects the category's first child to be the maps property; any other type makes the
            // cast throw.
            _propertyModel = (IPropertyModel)((CategoryEditorModel)DataContext).Children[0];
            IServiceProvider serviceProvider = (IServiceProvider)_propertyModel.Target;
            _designToolsViewModel = (DesignToolsViewModel)((DesignToolsView)serviceProvider.GetService(typeof(DesignToolsView))).DataContext;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Releases the subscriptions held by the child view models before the control leaves
            // the tree.
            this.ToolDeviceToSidSpecificationsMapsViewModel.Dispose();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The property's target view is used both as the service provider and as the BaseView
            // passed to the child view models.
            this.ToolDeviceToSidSpecificationsMapsViewModel = new ToolDeviceToSidSpecificationsMapsViewModel((ToolDeviceToSidSpecificationsMaps)_propertyModel.Value, (BaseView)_propertyModel.Target, _designToolsViewModel.UserInteraction);
        }
    }
}
