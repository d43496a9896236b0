using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;


namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Represents a view-model for a logic manager parameter.
    /// </summary>
    public class LogicManagerRowViewModel : CompositeTypeViewModel
    {
        #region Data Members
        private readonly LogicManagerControlDescriptor _descriptor;
        private readonly IUserInteraction _userInteraction;
        #endregion Data Members

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the LogicManagerRowViewModel class.
        /// </summary>
        /// <param name="descriptor">The logic manager descriptor.</param>
        /// <param name="paramDescriptor">The logic manager's parameter descriptor.</param>
        /// <param name="parameterDocument">The parameter's document.</param>
        /// <param name="identifier">The parameter's identifier.</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="userInteraction">The user interaction instance.</param>
        public LogicManagerRowViewModel(LogicManagerControlDescriptor descriptor, IParameterDescriptor paramDescriptor, IParameterDocument parameterDocument, LocalizedString identifier, IServiceProvider serviceProvider, IUserInteraction userInteraction) : base(paramDescriptor, parameterDocument, identifier, serviceProvider)
        {
            _descriptor = descriptor;
            _userInteraction = userInteraction;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the highlighted searchable property.
        /// </summary>
        public override SearchableProperty HighlightedProperty
        {
            get
            {
                // Search never highlights anything in this row, because the searchable properties
                // belong to the descriptor rather than to this view-model.
                return null;
            }

            // Assignments are ignored so that a search hit cannot open the dialog or change the
            // state of this row.
            set { } //do nothing
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Edits the value.
        /// </summary>
        /// <param name="parameter">The parameter</param>
        public override void EditValue(object parameter)
        {
            ILogicManagerParameter param;
            // A parameter passed in by the caller takes precedence; otherwise the parameter is
            // resolved by name from the document.
            if (parameter is ILogicManagerParameter)
            {
                param = (ILogicManagerParameter) parameter;
            }
            else
            {
                param = ParameterDocument.GetLogicManagerParameter(ParameterDescriptor.Name);
            }
            // Instantiate the enumerations
            LocalizedEnumeration[] enumerations = Array.ConvertAll(param.Descriptor.InputEnumerations, enumDescriptor => LocalizedEnumeration.Get(enumDescriptor));

            // The edit panel reads the setting from the settings file through a registry of its own.
            var registry = new ParameterDocumentUserRegistry();
            LogicManagerEditPanelViewModel vm = new LogicManagerEditPanelViewModel(param.Name.DisplayName, _descriptor, registry, () => NullParameterPollingGroupProvider.Singleton, _userInteraction, ServiceProvider);
            registry.ParametersAvailable(ParameterDocument);
            // The value is written back only when the dialog is confirmed; cancelling leaves the
            // parameter unchanged.
            if (_userInteraction.ShowDialog(vm))
            {
                // The write result is ignored, so a failed write is not reported to the user from
                // here.
                param.WriteValue(vm.EditedValue, success => { }, null);
            }
            vm.Dispose();
            registry.Dispose();
        }

        /// <summary>
        /// Gets a collection of searchable properties on this node and all its children.
        /// </summary>
        /// <param name="parents">The group of this node's parents.</param>
        /// <returns>The searchable properties.</returns>
        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            // The descriptor supplies the search results, which keeps them consistent with the
            // row's descriptor tree.
            return _descriptor.GetSearchableProperties(parents);
        }
        #endregion Methods
    }
}
