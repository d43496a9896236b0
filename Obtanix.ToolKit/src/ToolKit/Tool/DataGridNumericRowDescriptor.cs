/*
 * Describes one numeric row of a data grid: on top of the base row's parameter binding, it keeps a
 * number format and a localized enumeration, and saves both through JSON opt-in fields and through
 * ISerializable. When a parameter descriptor is bound, the base class first updates units,
 * read-only state and default value. This class then resolves the enumeration, following an
 * expression descriptor to another parameter on the same device when one exists. The row listens
 * to the enumeration's Changed event and re-signals it as an "Enumeration" property change, so the
 * subscription has to move whenever the enumeration object is replaced. Specify hands every
 * setting to a graph renderer.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.DataSerialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class DataGridNumericRowDescriptor : DataGridRowDescriptor, INumericEditorDescriptor, ICompatibleTypesFilterProvider
    {
        [JsonProperty(PropertyName = "NumberFormat")]
        private NumberFormat _numberFormat;

        [JsonProperty(PropertyName = "Enumeration")]
        private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;

        /// <summary>
        /// This constructor is intended to be used to create a data grid row
        /// descriptor that is to be added as a child to a data grid
        /// descriptor.
        /// </summary>
        public DataGridNumericRowDescriptor(ToolParameterName toolParameterName,
                                            IParameterDescriptor parameterDescriptor,
                                            IDescriptorProvider descrPrvdr,
                                            string label,
                                            NumberFormat numberFormat,
                                            Action endEditValueDelegate)
                : base(toolParameterName, label, parameterDescriptor, descrPrvdr, endEditValueDelegate)
        {
            // By this point the base constructor has already bound the parameter descriptor and
            // set the enumeration through the override; the number format is only stored
            // afterwards.
            _numberFormat = numberFormat;
        }

        public DataGridNumericRowDescriptor(DataGridNumericRowDescriptor other) : base(other)
        {
            _numberFormat = other._numberFormat;
            // Detaches from the enumeration set by the field initializer before taking the other
            // row's enumeration, so the handler ends up attached only to the one this row keeps.
            UnsubscribeEnumerationChanged();
            _enumeration = other._enumeration;
            SubscribeEnumerationChanged();
        }

        public override void Dispose()
        {
            // Unsubscribes before base disposal so the enumeration no longer calls back into the
            // disposed row.
            UnsubscribeEnumerationChanged();
            base.Dispose();
        }

        [JsonConstructor]
        public DataGridNumericRowDescriptor()
        {

        }

        protected DataGridNumericRowDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // These keys must match the ones written by GetObjectData.
            _numberFormat = info.Get<NumberFormat>("_numberFormat");
            _enumeration = info.Get<LocalizedEnumeration>("_enumeration");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_numberFormat", _numberFormat);
            info.AddValue("_enumeration", _enumeration);
        }

        public NumberFormat NumberFormat
        {
            get { return _numberFormat; }
            set
            {
                // The edit operation is built before the assignment so it captures the old format
                // alongside the new one.
                var editOperation = new EditOperation<NumberFormat>(this, "NumberFormat", _numberFormat, value);
                _numberFormat = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public bool AllowSlowIncrement
        {
            get { return true; }
        }

        public bool AllowFastIncrement
        {
            get { return true; }
        }

        /// <summary>
        /// Fixed step sizes for the numeric editor: slow steps use 1 and fast steps use 10, the
        /// same for every numeric row.
        /// </summary>
        public uint SlowIncrementPercentage
        {
            get { return 1; }
        }

        public uint FastIncrementPercentage
        {
            get { return 10; }
        }

        public LocalizedEnumeration Enumeration
        {
            get { return _enumeration; }
            set
            {
                // Unlike NumberFormat, this setter signals by name only, with no EditOperation
                // holding the old and new values.
                _enumeration = value; 
                SignalPropertyChanged("Enumeration");
            }
        }

        public override void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps,
                                                  IUserMessages specificationChangedReport)
        {
            // Uses the concrete ParameterDescriptor lookup rather than the base class's Descriptor
            // lookup; if the specification has no entry for this row, the current binding is kept.
            ParameterDescriptor paramDescriptor = toolDeviceToSidSpecificationsMaps.ParameterDescriptor(ToolParameterName);
            if (paramDescriptor != null)
            {
                SetParameterDescriptor(paramDescriptor, toolDeviceToSidSpecificationsMaps);
            }
        }

        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                // Only parameters whose data type is float, integer or fixed real are offered as
                // compatible.
                return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(
                    typeof (FloatDescriptor),
                    typeof (IntegerDescriptor),
                    typeof (FixedRealDescriptor));
            }
        }

        public override string ImageResourceKey
        {
            get { return "NumberTreeXAML"; }
        }

        public override System.Collections.Generic.IEnumerable<SearchableProperty> GetSearchableProperties(System.Collections.Generic.Stack<IToolGraphNode> parents)
        {
            return GetSearchableProperties(ImageResourceKey, parents);
        }

        public override void Specify(ToolKit.ToolGraph.IGraphRenderer formatter)
        {
            // Read-only state, continuous update and priority come from the base row; the
            // increment settings are the fixed values above.
            formatter.RenderDataGridNumericRow(ToolParameterName,
                                               Identifier,
                                               NumberFormat,
                                               Units,
                                               AllowFastIncrement,
                                               AllowSlowIncrement,
                                               FastIncrementPercentage,
                                               SlowIncrementPercentage,
                                               ReadOnly,
                                               UpdateContinuously,
                                               UpdatePriority,
                                               GroupName,
                                               Description,
                                               IsShared);
        }

        protected override void SetParameterDescriptor(IParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr)
        {
            // The base runs first, so units, read-only state, default value and help information
            // are updated before the enumeration.
            base.SetParameterDescriptor(paramDescriptor, descrPrvdr);

            var parameterDescriptor = paramDescriptor as ParameterDescriptor;
            if (parameterDescriptor != null)
            {
                // Unsubscribe and subscribe bracket the replacement, so Changed events from the
                // previous enumeration stop reaching this row and the new enumeration's events are
                // received.
                UnsubscribeEnumerationChanged();
                SetEnumeration(parameterDescriptor, descrPrvdr);
                SubscribeEnumerationChanged();
            }
        }

        private void SetEnumeration(ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr)
        {
            ExpressionDescriptor expressionDescriptor = paramDescriptor.ExpressionDescriptor;
            if (expressionDescriptor != null)
            {
                // An expression descriptor names another parameter, which is looked up on this
                // row's device. If it is found, its descriptor supplies the enumeration; if not,
                // the row's own descriptor is used.
                var redirectDescriptorKey = new ToolParameterName(ToolParameterName.DeviceName,
                                                                  expressionDescriptor.ParameterName);
                var redirectParamDesrptr = descrPrvdr.ParameterDescriptor(redirectDescriptorKey);
                if (redirectParamDesrptr != null)
                {
                    paramDescriptor = redirectParamDesrptr;
                }
            }

            // Assigns through the property so an "Enumeration" change is signalled even though no
            // Changed handler is attached at this moment.
            Enumeration = LocalizedEnumeration.Get(_enumeration, paramDescriptor);
        }

        private void SubscribeEnumerationChanged()
        {
            if (_enumeration != null) _enumeration.Changed += EnumerationChanged;
        }
        private void UnsubscribeEnumerationChanged()
        {
            if (_enumeration != null) _enumeration.Changed -= EnumerationChanged;
        }

        private void EnumerationChanged(LocalizedEnumeration sender)
        {
            // Turns the enumeration's own change into a property change of this row, under the
            // name DataGridNumericRowDescriptorViewModel checks for before refreshing its value.
            SignalPropertyChanged("Enumeration");
        }
    }
}
