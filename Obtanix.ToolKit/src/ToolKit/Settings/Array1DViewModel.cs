/*
 * Presents a one-dimensional array setting as a single entry that opens a lookup-table editor
 * dialog when edited. The array descriptor passed in holds the number format and the highlighted
 * search property, and this view model reads and writes both through to it. Searching for
 * properties and highlighting a found one go through the same descriptor. Setting a non-null
 * highlighted property opens the editor straight away, so the user lands on the matching value.
 */
namespace Obtanix.ToolKit.Settings
{
    using System;
    using System.Collections.Generic;
    using Obtanix.DataAccess;
    using Obtanix.Localize;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.ToolKit.Search;
    using Obtanix.ToolKit.Tool;
    using Obtanix.ToolKit.ToolGraph;

    /// <summary>
    /// Built by GenericSettingsEditorControlDescriptorFactory only when the parameter's data type
    /// is an IArrayDescriptor, which the cast in the constructor relies on.
    /// </summary>
    public class Array1DViewModel : CompositeTypeViewModel, IFormatable
    {
        private readonly Array1DDescriptor _arrayDescriptor;
        private readonly IUserInteraction _userInteraction;
        private readonly ISettingsViewFactory _settingsViewFactory;
        private readonly ParameterDescriptor _descriptor;

        public Array1DViewModel(Array1DDescriptor arrayDescriptor, IUserInteraction userInteraction, IParameterDescriptor paramDescriptor, IParameterDocument parameterDocument, LocalizedString identifier, IServiceProvider serviceProvider, ISettingsViewFactory settingsViewFactory)
            : base(paramDescriptor, parameterDocument, identifier, serviceProvider)
        {
            _arrayDescriptor = arrayDescriptor;
            _userInteraction = userInteraction;
            _settingsViewFactory = settingsViewFactory;
            _descriptor = (ParameterDescriptor)paramDescriptor;
            // Must run after _arrayDescriptor is assigned, because the NumberFormat setter writes
            // into it. It replaces whatever format the descriptor was created with: an integer
            // element type gets default(NumberFormat), and any other element type gets the user's
            // preferred format.
            NumberFormat = ((Sid.Descriptors.IArrayDescriptor)_descriptor.DataTypeDescriptor).DataTypeDescriptor is IntegerDescriptor ? default(NumberFormat) : userInteraction.PreferredNumberFormat;
        }

        public NumberFormat NumberFormat
        {
            get => _arrayDescriptor.NumberFormat;
            set => _arrayDescriptor.NumberFormat = value;
        }

        /// <summary>
        /// Any non-null value also opens the editor dialog. Assigning null only clears the stored
        /// highlight and opens nothing.
        /// </summary>
        public override SearchableProperty HighlightedProperty
        {
            get => _arrayDescriptor.HighlightedProperty;
            set
            {
                _arrayDescriptor.HighlightedProperty = value;

                if (value != null)
                {
                    EditValue(null);
                }
            }
        }

        public override void EditValue(object parameter)
        {
            // The editor gets the same array descriptor, so format and highlight changes made here
            // show up in it. A null polling-group provider is passed because a settings file is
            // edited rather than live device values.
            SettingsLookupTableEditorViewModel viewModel = new SettingsLookupTableEditorViewModel(_arrayDescriptor, _userInteraction, _descriptor, ParameterDocument, NullParameterPollingGroupProvider.Singleton, ServiceProvider);
            IWindowView windowView = (IWindowView)_settingsViewFactory.GetView(viewModel, _userInteraction.Owner);
            // The dialog's result is discarded, and any edits reach the parameter document through
            // the editor view model.
            _ = windowView.ShowDialog();
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            return _arrayDescriptor.GetSearchableProperties(parents);
        }
    }
}
