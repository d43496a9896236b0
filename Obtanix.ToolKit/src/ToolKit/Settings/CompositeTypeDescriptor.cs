/*
 * Adapts a CompositeTypeViewModel to the control-descriptor shape that the settings panel and
 * search expect. It forwards number format, highlighting, search and parameter name to the wrapped
 * view model. Location and Size are plain stored values.
 */
namespace Obtanix.ToolKit.Settings
{
    using System.Collections.Generic;
    using Obtanix.DataAccess;
    using Obtanix.Sid.Descriptors;
    using Obtanix.ToolKit.Search;
    using Obtanix.ToolKit.Tool;
    using Obtanix.ToolKit.ToolGraph;

    public class CompositeTypeDescriptor : Node, IControlDescriptor, IFormatable, ISearchable, IParameterAssociate, IDeviceAssociate
    {
        public CompositeTypeDescriptor(CompositeTypeViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public CompositeTypeViewModel ViewModel { get; }

        /// <summary>
        /// Empty because a composite entry has no single default property to bind.
        /// </summary>
        public string DefaultPropertyName => string.Empty;

        public SerializablePoint Location { get; set; }

        public SerializableSize Size { get; set; }

        public NumberFormat NumberFormat
        {
            // The getter returns NumberFormat.Auto when the view model is not IFormatable, and the
            // setter then silently does nothing. Array and 3D lookup-table view models are
            // IFormatable, so both directions reach them.
            get => ViewModel is IFormatable formatable ? formatable.NumberFormat : NumberFormat.Auto;

            set
            {
                if (ViewModel is IFormatable formatable)
                {
                    formatable.NumberFormat = value;
                }
            }
        }

        public SearchableProperty HighlightedProperty
        {
            get => ViewModel.HighlightedProperty;
            set => ViewModel.HighlightedProperty = value;
        }

        public ParameterName ParameterName => ViewModel.ParameterDescriptor.Name;

        /// <summary>
        /// Always null, because these entries come from a settings file and not from a device.
        /// </summary>
        public DeviceName DeviceName => null;

        public IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            return ViewModel.GetSearchableProperties(parents);
        }
    }
}
