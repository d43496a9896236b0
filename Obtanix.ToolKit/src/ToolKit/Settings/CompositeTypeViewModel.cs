/*
 * Base view model for settings whose value is edited as a whole in a separate dialog, such as
 * arrays and lookup tables. It holds the parameter descriptor, the document the value lives in, a
 * display identifier and a service provider fixed at construction. Subclasses supply highlighting,
 * editing and searchable properties.
 */
namespace Obtanix.ToolKit.Settings
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Obtanix.DataAccess;
    using Obtanix.Localize;
    using Obtanix.Sid;
    using Obtanix.ToolKit.Search;
    using Obtanix.ToolKit.Tool;
    using Obtanix.ToolKit.ToolGraph;

    public abstract class CompositeTypeViewModel : IServiceProvider, ISearchable, INotifyPropertyChanged
    {
        public CompositeTypeViewModel(IParameterDescriptor paramDescriptor, IParameterDocument parameterDocument, LocalizedString identifier, IServiceProvider serviceProvider)
        {
            ParameterDescriptor = paramDescriptor;
            ParameterDocument = parameterDocument;
            Identifier = identifier;
            ServiceProvider = serviceProvider;
        }

        public LocalizedString Identifier { get; }

        public IParameterDocument ParameterDocument { get; }

        public IParameterDescriptor ParameterDescriptor { get; }

        public abstract SearchableProperty HighlightedProperty { get; set; }

        protected IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// Editing is possible only when a parameter document was supplied, because edits are
        /// written into it.
        /// </summary>
        public bool CanEditValue()
        {
            return ParameterDocument != null;
        }

        /// <summary>
        /// Forwards every request to the provider given at construction, with no lookup of its own.
        /// </summary>
        public object GetService(System.Type serviceType)
        {
            return ServiceProvider.GetService(serviceType);
        }

        public abstract void EditValue(object parameter);

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public abstract IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents);
    }
}
