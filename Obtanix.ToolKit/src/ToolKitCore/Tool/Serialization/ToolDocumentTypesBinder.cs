/*
 * Maps between CLR types and the short type names that JSON.NET records in tool documents when
 * type names are included. On write, only the type's simple Name is emitted and the assembly name
 * is left out. On read, that name is matched against a fixed list of document types by simple
 * name, and the assembly name is disregarded. A name that matches no listed type binds to null, so
 * only types in the list can be materialized from a document by name. The two methods must stay
 * symmetric: whatever BindToName writes has to be resolvable by BindToType from the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Serialization;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool.PlottingData;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.Tool.Trending.TextDataLog;
using Obtanix.ToolKit.Tool.Trending.BinaryDataLog;
using Obtanix.ToolKit.Gradients;
using Obtanix.ToolKit.LineStyles;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid;
using Obtanix.DataAccess;

namespace Obtanix.ToolKitCore.Tool.Serialization
{
    public class ToolDocumentTypesBinder : ISerializationBinder
    {
        /// <summary>
        /// The assemblyName argument is not consulted. The lookup depends only on typeName, which
        /// is the value BindToName wrote.
        /// </summary>
        public Type BindToType(string assemblyName, string typeName)
        {
            // Matching uses Type.Name, so the namespace and any enclosing type are dropped;
            // SettingsView.SettingsViewDeviceName is found by 'SettingsViewDeviceName' alone.
            // SingleOrDefault returns null for a name that is not listed, and throws
            // InvalidOperationException if two listed types share the same simple name.
            return _knownTypes.SingleOrDefault(t => t.Name == typeName);
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            // A null assembly name leaves the recorded type name without an assembly part, so
            // documents do not carry assembly identities.
            assemblyName = null;
            // Only the simple name is written, with no namespace. This is the value BindToType
            // later compares against each listed type's Name.
            typeName = serializedType.Name;
        }

        /// <summary>
        /// Every type that can be named in a tool document must appear here, or it will not bind
        /// back on read. Simple names must be unique across the list. Adding a type whose Name
        /// equals an existing entry's, even from another namespace, makes every lookup of that name
        /// throw. Renaming a listed class changes the name written from then on, and documents that
        /// hold the old name no longer resolve it.
        /// </summary>
        private readonly List<Type> _knownTypes = new List<Type>
            {
                typeof (OnlineView),
                typeof (SettingsView),
                typeof (OfflineEditorButtonDescriptor),

                typeof (Page),
                typeof (PageFolderDescriptor),
                typeof (ToolHomePage),

                typeof (ImageRepository),
                typeof (SerializableImage),
                typeof (SerializableLibraryImage),
                typeof (SerializableVectorImage),

                typeof (DeviceName),
                typeof (SettingsView.SettingsViewDeviceName),
                typeof (ToolLabelDescriptor),

                typeof (HelpInformationDescriptor),
                typeof (SidHelpInformationDescriptor),
                typeof (EventHelpInformationDescriptor),
                typeof (HelpButtonDescriptor),
                typeof (StringViewDescriptor),
                typeof (CheckBoxViewDescriptor),
                typeof (LedViewDescriptor),
                typeof (DateTimeViewDescriptor),
                typeof (ParameterDescriptor),
                typeof (StructureFieldParameterDescriptor),
                typeof (RunButtonDescriptor),
                typeof (Animation),
                typeof (AnimationFrame),
                typeof (AnimationRepository),
                typeof (ToggleButtonDescriptor),
                typeof (MomentaryButtonDescriptor),
                typeof (SwitchableImageDescriptor),
                typeof (LocalizedEnumeration),
                typeof (EnumerationDescriptor),
                typeof (LocalizedEnumeration.Element),
                typeof (ToolKit.Tool.EnumerationView.EnumerationViewDescriptor),
                typeof (NumberFormat),

                typeof (ToolKit.Tool.NumericView.NumericViewDescriptor),
                typeof (StaticImageDescriptor),
                typeof (ParameterGroupDescriptor),
                typeof (Array1DDescriptor),
                typeof (DoubleValueSourceDescriptor),
                typeof (Threshold),
                typeof (ToolKit.Tool.ReferenceLine.ReferenceLine),

                typeof (Obtanix.ToolKit.Tool.Bar),
                typeof (BarChartDescriptor),
                typeof (ArrayDescriptor),
                typeof (BitFieldBooleanDescriptor),
                typeof (BitFieldEnumeratedIntegerDescriptor),
                typeof (BitFieldIntegerDescriptor),
                typeof (BitFieldsDescriptor),
                typeof (BitVectorDescriptor),
                typeof (BooleanDescriptor),
                typeof (EnumeratedIntegerDescriptor),
                typeof (FixedRealDescriptor),
                typeof (FloatDescriptor),
                typeof (IntegerDescriptor),
                typeof (MultiParameterArrayDescriptor),
                typeof (StringDescriptor),
                typeof (StructureDescriptor),
                typeof (TimerDescriptor),
                typeof (WgTimeDescriptor),

                typeof (EnumValueMapping),
                typeof (ElseValueMapping),
                typeof (BufferedEditingViewDescriptor),
                typeof (FunctionButtonDescriptor),
                typeof (LocalizedFunctionConfirmationMessage),
                typeof (FunctionDescriptor),
                typeof (PermissiveDescriptor),
                typeof (ToolPropertiesPanelDescriptor),

                typeof (LogicManagerControlDescriptor),
                typeof (LogicManagerDescriptor),
                typeof (SwitchablePanelViewDescriptor),
                typeof (SwitchablePanel),
                typeof (RoundGaugePanelDescriptor),

                typeof(SerializableGradient),
                typeof(SerializableLinearGradient),
                typeof(SerializableRadialGradient),
                typeof (ToolKit.Tool.EventStatusControl.EventStatusControlDescriptor),
                typeof (EventStatusDescriptor),
                typeof (CommunicationProperties),
                typeof (EventStatusDescriptor.AttributeDescriptor),
                typeof (EventStatusDescriptor.EventDescriptor),
                typeof (EventStatusDescriptor.CommandDescriptor),
                typeof (EventStatusColumn),
                typeof (EventStatusBitVectorColumn),
                typeof (ToolKit.Tool.EventStatusControl.EventStatusConstantStringColumn),
                typeof (LocalizedEventStatusConstantString),

                typeof (LookupTable2DDescriptor),
                typeof (GridLayoutProperties),
                typeof (LookupTable3DDescriptor),

                typeof (XYChartViewDescriptor),

                typeof (SerializableLineStyle),
                typeof (DataSeries),
                typeof (DataPoint),
                typeof (NavigationButtonDescriptor),
                typeof (TrendChartDescriptor),
                typeof (Plot),
                typeof (ParameterValueLog),
                typeof (DataLogBase),
                typeof (ReadOnlyDataLog),
                typeof (ToolKitDataLog),
                typeof (ParameterValueLogCollection),
                typeof (DataLogBufferProvider),
                typeof (BinaryDataLogBufferProvider),
                typeof (CsvDataLogProvider),

                typeof(PlotLegendConfiguration),
                typeof(PageContainerVisibilityMap),
                typeof(PageContainersVisibilityConfiguration),
                typeof(GridCellSize),
                typeof(GridColumnDescriptor),
                typeof(GridLayoutDescriptor),
                typeof(GridRowDescriptor),
                typeof(GridSplitterDescriptor),
                typeof(ParameterNameSynchronizer),
                typeof(LookupTable2DChartDescriptor),
                typeof(LookupTable3DChartDescriptor),
                typeof(DataGridDescriptor),
                typeof(DataGridColumnsConfiguration),
                typeof(DataGridRowDescriptor),
                typeof(MomentaryFunctionDescriptor),
                typeof(DataGridArrayRowDescriptor),
                typeof(DataGridDateTimeRowDescriptor),
                typeof(DataGridEnumerationRowDescriptor),
                typeof(DataGridFunctionButtonRowDescriptor),
                typeof(DataGridMomentaryButtonRowDescriptor),
                typeof(DataGridNumericRowDescriptor),
                typeof(DataGridStringRowDescriptor),
                typeof(DataGridTimespanRowDescriptor)

            };
    }
}
