using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Represents a view-model for an editable lookup table parameter.
    /// </summary>
    public class LookupTable2dViewModel : CompositeTypeViewModel, Tool.IFormatable
    {
        #region Data Members
        private readonly Tool.LookupTable2DDescriptor _lookupTable2dDescriptor;
        private readonly IUserInteraction _userInteraction;
        private readonly ISettingsViewFactory _settingsViewFactory;

        private readonly bool _displayFullName;
        private readonly LookupTableDescriptor _descriptor;
        #endregion Data Members


        #region Constructors
        /// <summary>
        /// Initializes a new instance of the LookupTable2dViewModel class.
        /// </summary>
        /// <param name="lookupTable2dDescriptor">The descriptor for the lookup table.</param>
        /// <param name="userInteraction">The user interactions with the lookup table.</param>
        /// <param name="paramDescriptor">The lookup table's parameter descriptor.</param>
        /// <param name="parameterDocument">The parameter's document.</param>
        /// <param name="identifier">The parameter's identifier.</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="settingsViewFactory">The settings view factory.</param>
        /// <param name="displayFullName">display full name on pobeen search.</param>
        public LookupTable2dViewModel(Tool.LookupTable2DDescriptor lookupTable2dDescriptor, IUserInteraction userInteraction, IParameterDescriptor paramDescriptor, IParameterDocument parameterDocument, LocalizedString identifier, IServiceProvider serviceProvider, ISettingsViewFactory settingsViewFactory, bool displayFullName) : base(paramDescriptor, parameterDocument, identifier, serviceProvider)
        {
            _lookupTable2dDescriptor = lookupTable2dDescriptor;
            _userInteraction = userInteraction;
            _settingsViewFactory = settingsViewFactory;
            _displayFullName = displayFullName;
            // The parameter descriptor must be a LookupTableDescriptor, otherwise this cast throws
            // InvalidCastException.
            _descriptor = (LookupTableDescriptor)paramDescriptor;
            // Tables with integer output elements use the default format; all others use the
            // user's preferred format. The output array's element type decides which one applies.
            NumberFormat = ((IArrayDescriptor)_descriptor.OutputArrayDescriptor.DataTypeDescriptor).DataTypeDescriptor is IntegerDescriptor ? default(NumberFormat) : userInteraction.PreferredNumberFormat;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the preferred number format.
        /// </summary>
        public NumberFormat NumberFormat
        {
            get
            {
                // Only the index format is read back, because the setter keeps the index and
                // output formats equal.
                return _lookupTable2dDescriptor.IndexNumberFormat;
            }
            set
            {
                // Both axes share one format, so setting this property updates the index and the
                // output formats together.
                _lookupTable2dDescriptor.IndexNumberFormat = value;
                _lookupTable2dDescriptor.OutputNumberFormat = value;
            }
        }

        /// <summary>
        /// Gets or sets the highlighted property.
        /// </summary>
        public override SearchableProperty HighlightedProperty
        {
            get { return _lookupTable2dDescriptor.HighlightedProperty; }
            set
            {
                _lookupTable2dDescriptor.HighlightedProperty = value;
                // A non-null search highlight opens the editor dialog at once, so that the matched
                // cell is shown to the user. Clearing the highlight opens nothing.
                if (value != null)
                    EditValue(null);
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Edits this setting.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public override void EditValue(object parameter)
        {
            // The editor is given a null polling group provider, so the dialog does not poll the
            // device for live values.
            SettingsLookupTableEditorViewModel settingsLookupTableEditorViewModel = new SettingsLookupTableEditorViewModel(_lookupTable2dDescriptor, _userInteraction, _descriptor, ParameterDocument, NullParameterPollingGroupProvider.Singleton, ServiceProvider);
            ((IWindowView)_settingsViewFactory.GetView(settingsLookupTableEditorViewModel, _userInteraction.Owner)).ShowDialog();
        }

        /// <summary>
        /// Gets a collection of searchable properties on this node and all its children.
        /// </summary>
        /// <param name="parents">The group of this node's parents.</param>
        /// <returns>The searchable properties.</returns>
        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            // The descriptor produces the search results, and these match the highlights that the
            // editor later displays.
            return _lookupTable2dDescriptor.GetSearchableProperties(parents);
        }

        #endregion Methods
    }
}
