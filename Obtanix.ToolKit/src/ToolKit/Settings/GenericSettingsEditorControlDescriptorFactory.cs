/*
 * Maps each settings parameter descriptor to the control descriptor that displays it in the
 * generic settings editor. Plain parameters are sorted by data type into check box, enumeration,
 * string, numeric, date-time or array controls. Lookup tables become 2D or 3D table entries, and
 * logic managers become a logic-manager row. The array, lookup-table and logic-manager cases are
 * wrapped in CompositeTypeDescriptor around a view model, so they open a dialog instead of editing
 * in place. The settings file, user interaction and service provider are stored once and shared by
 * every descriptor this factory creates.
 */
namespace Obtanix.ToolKit.Settings
{
    using System;
    using Obtanix.DataAccess;
    using Obtanix.Localize;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.ToolKit.Tool;
    using Obtanix.ToolKit.Tool.EnumerationView;
    using Obtanix.ToolKit.Tool.NumericView;

    public class GenericSettingsEditorControlDescriptorFactory
    {
        private readonly ISettingsFile _settingsFile;
        /// <summary>
        /// Chooses the label for every control: the full display name when true, otherwise only the
        /// last sub-name of the parameter path.
        /// </summary>
        private readonly bool _useFullPathName;
        private readonly IServiceProvider _serviceProvider;
        private readonly IUserInteraction _userInteraction;

        public GenericSettingsEditorControlDescriptorFactory(IServiceProvider serviceProvider, ISettingsFile settingsFile, IUserInteraction userInteraction, bool useFullPathName)
        {
            _serviceProvider = serviceProvider;
            _settingsFile = settingsFile;
            _userInteraction = userInteraction;
            _useFullPathName = useFullPathName;
        }

        /// <summary>
        /// Checks run in order and return at the first match. Any descriptor that matches no branch
        /// returns null, including a ParameterDescriptor whose data type is none of those tested,
        /// so callers must handle null.
        /// </summary>
        public IControlDescriptor CreateControlDescriptor(IParameterDescriptor descriptor)
        {
            // The tool part of the name is null because the parameter comes from a settings file
            // and not from a tool.
            var parameterName = new ToolParameterName(null, descriptor.Name);
            var defaultIdentifier = new LocalizedString(_useFullPathName ? parameterName.ParameterName.DisplayName : parameterName.ParameterName.LastSubName);

            // Each plain-parameter branch sets UpdateContinuously to false and turns on the SID
            // description for help text.
            if (descriptor is ParameterDescriptor parameterDescriptor)
            {
                if (parameterDescriptor.DataTypeDescriptor is BooleanDescriptor)
                {
                    return new CheckBoxViewDescriptor(defaultIdentifier, parameterName, parameterDescriptor, _settingsFile)
                    {
                        UpdateContinuously = false,
                        HelpInformation =
                        {
                            UseSidDescription = true
                        }
                    };
                }

                // This check comes before the integer/float/fixed test below, so an enumerated
                // type is shown as an enumeration even if it would also pass the numeric check.
                if (parameterDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor)
                {
                    return new EnumerationViewDescriptor(defaultIdentifier, parameterName, parameterDescriptor)
                    {
                        UpdateContinuously = false,
                        ReadOnly = false,
                        Units = new LocalizedString(parameterDescriptor.Units),
                        HelpInformation =
                        {
                            UseSidDescription = true
                        }
                    };
                }

                if (parameterDescriptor.DataTypeDescriptor is StringDescriptor)
                {
                    return new StringViewDescriptor(defaultIdentifier, parameterName, parameterDescriptor)
                    {
                        UpdateContinuously = false,
                        ReadOnly = false,
                        AutoSizeValue = true,
                        HelpInformation =
                        {
                            UseSidDescription = true
                        }
                    };
                }

                // All three numeric kinds share one view. An integer type gets
                // default(NumberFormat), and the other two get the user's preferred format.
                if (parameterDescriptor.DataTypeDescriptor is IntegerDescriptor ||
                    parameterDescriptor.DataTypeDescriptor is FloatDescriptor ||
                    parameterDescriptor.DataTypeDescriptor is FixedRealDescriptor)
                {
                    return new NumericViewDescriptor(defaultIdentifier, parameterName, parameterDescriptor, _settingsFile)
                    {
                        UpdateContinuously = false,
                        Units = new LocalizedString(parameterDescriptor.Units),
                        ReadOnly = false,
                        NumberFormat = parameterDescriptor.DataTypeDescriptor is IntegerDescriptor ? default(NumberFormat) : _userInteraction.PreferredNumberFormat,
                        HelpInformation =
                        {
                            UseSidDescription = true
                        }
                    };
                }

                // Only absolute times get a date-time view. A WgTimeDescriptor of any other type
                // falls through every check and ends in the null return.
                if (parameterDescriptor.DataTypeDescriptor is WgTimeDescriptor wgTimeDescriptor &&
                    wgTimeDescriptor.Type == WgTimeDescriptor.WgTimeType.AbsoluteTime)
                {
                    return new DateTimeViewDescriptor(defaultIdentifier, parameterName, parameterDescriptor)
                    {
                        UpdateContinuously = false,
                        ReadOnly = false,
                        HelpInformation =
                        {
                            UseSidDescription = true
                        }
                    };
                }

                if (parameterDescriptor.DataTypeDescriptor is IArrayDescriptor)
                {
                    // The label is computed the same way as defaultIdentifier. The preferred
                    // number format set here is overwritten by the Array1DViewModel constructor,
                    // which picks default(NumberFormat) for integer elements.
                    var arrayDescriptor = new Array1DDescriptor(
                        new LocalizedString(_useFullPathName ? parameterDescriptor.Name.DisplayName : parameterDescriptor.Name.LastSubName),
                        new ToolParameterName(null, parameterDescriptor.Name),
                        parameterDescriptor)
                    {
                        UpdateContinuously = false,
                        NumberFormat = _userInteraction.PreferredNumberFormat,
                        HelpInformation =
                        {
                            UseSidDescription = true
                        }
                    };

                    // The view factory is looked up from the service provider on each call and
                    // cast. If the service is not registered, null reaches the view model and
                    // fails only when the value is edited.
                    return new CompositeTypeDescriptor(
                        new Array1DViewModel(
                            arrayDescriptor,
                            _userInteraction,
                            descriptor,
                            _settingsFile,
                            defaultIdentifier,
                            _serviceProvider,
                            (ISettingsViewFactory)_serviceProvider.GetService(typeof(ISettingsViewFactory))));
                }
            }
            else if (descriptor is LookupTableDescriptor lookupTableDescriptor)
            {
                // Lookup tables are sorted only by IndexCount: exactly 1 gives a 2D table, and
                // every other count, including 0, goes to the 3D path.
                if (lookupTableDescriptor.IndexCount == 1)
                {
                    return GetLookupTable2D(lookupTableDescriptor, defaultIdentifier);
                }
                else // should be 2D
                {
                    // The 3D path reads IndexArrayDescriptors[0] and [1], so it needs at least two
                    // index arrays.
                    return GetLookupTable3D(lookupTableDescriptor, defaultIdentifier);
                }
            }
            else if (descriptor is LogicManagerDescriptor logicManagerDescriptor)
            {
                // The logic-manager control descriptor is built with its SID help text and then
                // wrapped in a row view model, so it appears in the panel as a composite entry.
                return new CompositeTypeDescriptor(
                new LogicManagerRowViewModel(
                    new LogicManagerControlDescriptor(
                        defaultIdentifier,
                        new ToolParameterName(null, logicManagerDescriptor.Name),
                        logicManagerDescriptor)
                    {
                        HelpInformation =
                        {
                            UseSidDescription = true
                        }
                    },
                    descriptor,
                    _settingsFile,
                    defaultIdentifier,
                    _serviceProvider,
                    _userInteraction));
            }

            return null;
        }

        /// <summary>
        /// One index axis plus the output. Both get the preferred number format, with continuous
        /// updates off for both.
        /// </summary>
        private IControlDescriptor GetLookupTable2D(LookupTableDescriptor lookupTableDescriptor, LocalizedString defaultIdentifier)
        {
            // The index axis is labelled from the first index array's name, and the output from
            // the table's own name. Both follow the same full-path-or-last-sub-name rule.
            var indexIdentifier = new LocalizedString(_useFullPathName ? lookupTableDescriptor.IndexArrayDescriptors[0].Name.DisplayName : lookupTableDescriptor.IndexArrayDescriptors[0].Name.LastSubName);
            var outputIdentifier = new LocalizedString(_useFullPathName ? lookupTableDescriptor.Name.DisplayName : lookupTableDescriptor.Name.LastSubName);

            return new CompositeTypeDescriptor(
            new LookupTable2dViewModel(
                new LookupTable2DDescriptor(indexIdentifier, outputIdentifier, new ToolParameterName(null, lookupTableDescriptor.Name), lookupTableDescriptor)
                {
                    UpdateIndexContinuously = false,
                    UpdateOutputContinuously = false,
                    IndexNumberFormat = _userInteraction.PreferredNumberFormat,
                    OutputNumberFormat = _userInteraction.PreferredNumberFormat,
                    IndexHelpInformation = { UseSidDescription = true },
                    OutputHelpInformation = { UseSidDescription = true }
                },
                _userInteraction,
                lookupTableDescriptor,
                _settingsFile,
                defaultIdentifier,
                _serviceProvider,
                (ISettingsViewFactory)_serviceProvider.GetService(typeof(ISettingsViewFactory)),
                _useFullPathName));
        }

        /// <summary>
        /// Index array 0 is the horizontal axis and index array 1 is the vertical axis. All three
        /// parts start with the preferred format, which LookupTable3dViewModel then sets again from
        /// the output element type.
        /// </summary>
        private IControlDescriptor GetLookupTable3D(LookupTableDescriptor lookupTableDescriptor, LocalizedString defaultIdentifier)
        {
            var horizontalIndexIdentifier = new LocalizedString(_useFullPathName ? lookupTableDescriptor.IndexArrayDescriptors[0].Name.DisplayName : lookupTableDescriptor.IndexArrayDescriptors[0].Name.LastSubName);
            var outputIdentifier = new LocalizedString(_useFullPathName ? lookupTableDescriptor.Name.DisplayName : lookupTableDescriptor.Name.LastSubName);
            var verticalIndexIdentifier = new LocalizedString(_useFullPathName ? lookupTableDescriptor.IndexArrayDescriptors[1].Name.DisplayName : lookupTableDescriptor.IndexArrayDescriptors[1].Name.LastSubName);

            return new CompositeTypeDescriptor(
                   new LookupTable3dViewModel(
                       new LookupTable3DDescriptor(horizontalIndexIdentifier, verticalIndexIdentifier, outputIdentifier, new ToolParameterName(null, lookupTableDescriptor.Name), lookupTableDescriptor)
                       {
                           UpdateVerticalIndexContinuously = false,
                           UpdateHorizontalIndexContinuously = false,
                           UpdateOutputContinuously = false,
                           VerticalIndexNumberFormat = _userInteraction.PreferredNumberFormat,
                           HorizontalIndexNumberFormat = _userInteraction.PreferredNumberFormat,
                           OutputNumberFormat = _userInteraction.PreferredNumberFormat,
                           HorizontalIndexHelpInformation = { UseSidDescription = true },
                           VerticalIndexHelpInformation = { UseSidDescription = true },
                           OutputHelpInformation = { UseSidDescription = true }
                       },
                       _userInteraction,
                       lookupTableDescriptor,
                       _settingsFile,
                       defaultIdentifier,
                       _serviceProvider,
                       (ISettingsViewFactory)_serviceProvider.GetService(typeof(ISettingsViewFactory)),
                       _useFullPathName));
        }
    }
}
