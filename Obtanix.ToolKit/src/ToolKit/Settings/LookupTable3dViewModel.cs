/*
 * Presents a lookup table with two index axes as a single entry that opens the table editor
 * dialog. A 3D table descriptor holds the display formats and search highlight, and this view
 * model reads and writes them through to it. One NumberFormat value covers both index axes and the
 * output. As with the array view model, a non-null highlighted property opens the editor
 * immediately.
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

    public class LookupTable3dViewModel : CompositeTypeViewModel, IFormatable
    {
        private readonly LookupTable3DDescriptor _lookupTable3dDescriptor;
        private readonly IUserInteraction _userInteraction;
        private readonly ISettingsViewFactory _settingsViewFactory;
        /// <summary>
        /// Stored from the constructor but not read by any member here.
        /// </summary>
        private readonly bool _displayFullName;
        private readonly LookupTableDescriptor _descriptor;

        public LookupTable3dViewModel(LookupTable3DDescriptor lookupTable3dDescriptor, IUserInteraction userInteraction, IParameterDescriptor paramDescriptor, IParameterDocument parameterDocument, LocalizedString identifier, IServiceProvider serviceProvider, ISettingsViewFactory settingsViewFactory, bool displayFullName)
                : base(paramDescriptor, parameterDocument, identifier, serviceProvider)
        {
            _lookupTable3dDescriptor = lookupTable3dDescriptor;
            _userInteraction = userInteraction;
            _settingsViewFactory = settingsViewFactory;
            _displayFullName = displayFullName;
            // The cast requires a LookupTableDescriptor, which the factory always passes on the 3D
            // path.
            _descriptor = (LookupTableDescriptor)paramDescriptor;
            // The format is chosen from the output's element type: integer outputs get
            // default(NumberFormat), anything else the user's preferred format. Assigning it
            // through the property overwrites the formats the factory gave all three parts.
            NumberFormat = ((Sid.Descriptors.IArrayDescriptor)_descriptor.OutputArrayDescriptor.DataTypeDescriptor).DataTypeDescriptor is IntegerDescriptor ? default(NumberFormat) : userInteraction.PreferredNumberFormat;
        }

        public NumberFormat NumberFormat
        {
            // Only the vertical index format is read back. This matches the others as long as they
            // are changed only through this setter.
            get => _lookupTable3dDescriptor.VerticalIndexNumberFormat;
            set
            {
                _lookupTable3dDescriptor.VerticalIndexNumberFormat = value;
                _lookupTable3dDescriptor.HorizontalIndexNumberFormat = value;
                _lookupTable3dDescriptor.OutputNumberFormat = value;
            }
        }

        public override SearchableProperty HighlightedProperty
        {
            get => _lookupTable3dDescriptor.HighlightedProperty;
            set
            {
                _lookupTable3dDescriptor.HighlightedProperty = value;

                // Opens the editor only for a non-null value. Clearing the highlight just stores
                // null.
                if (value != null)
                {
                    EditValue(null);
                }
            }
        }

        public override void EditValue(object parameter)
        {
            // The editor works on the same descriptor, so formats and highlights set here apply
            // inside it. A null polling-group provider is used because the values come from the
            // settings file.
            SettingsLookupTableEditorViewModel viewModel = new SettingsLookupTableEditorViewModel(_lookupTable3dDescriptor, _userInteraction, _descriptor, ParameterDocument, NullParameterPollingGroupProvider.Singleton, ServiceProvider);
            IWindowView windowView = (IWindowView)_settingsViewFactory.GetView(viewModel, _userInteraction.Owner);
            _ = windowView.ShowDialog();
        }

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            return _lookupTable3dDescriptor.GetSearchableProperties(parents);
        }
    }
}
