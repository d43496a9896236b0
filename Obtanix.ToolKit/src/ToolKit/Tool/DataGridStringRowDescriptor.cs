/*
 * Describes a grid row for a text parameter and keeps the maximum text length taken from the
 * parameter's string data type, so a string editor can limit input. The limit survives copying,
 * JSON (opt-in, under MaxCharacterCount) and binary serialization. The rest of the row's state is
 * left to DataGridRowDescriptor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Grid row for a string parameter; its editor takes at most the parameter's maximum number
    /// of characters.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class DataGridStringRowDescriptor : DataGridRowDescriptor, IStringEditorDescriptor, ICompatibleTypesFilterProvider, IDeviceAssociate
    {
        /// <summary>
        /// Stored in JSON as MaxCharacterCount but in binary serialization under the field's own
        /// name, so renaming the field changes the key that GetObjectData and the deserializing
        /// constructor share.
        /// </summary>
        [JsonProperty(PropertyName = "MaxCharacterCount")]
        private int _maxCharacterCount;

        /// <summary>
        /// Sets no maximum itself; _maxCharacterCount changes only through SetParameterDescriptor,
        /// the copy constructor and deserialization.
        /// </summary>
        public DataGridStringRowDescriptor(ToolParameterName toolParameterName, IParameterDescriptor parameterDescriptor, IDescriptorProvider descrPrvdr, string label, Action endEditValueDelegate)
            : base(toolParameterName, label, parameterDescriptor, descrPrvdr, endEditValueDelegate)
        {
        }

        public DataGridStringRowDescriptor(DataGridStringRowDescriptor other)
            : base(other)
        {
            // Copies the limit directly, without reading the parameter's descriptor again.
            _maxCharacterCount = other._maxCharacterCount;
        }

        /// <summary>
        /// Used by Json.NET, which then fills the opt-in members, including the private limit
        /// field.
        /// </summary>
        [JsonConstructor]
        public DataGridStringRowDescriptor()
        {
        }

        protected DataGridStringRowDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Must read the same key GetObjectData writes; SerializationInfo.GetInt32 throws when
            // that key is absent.
            _maxCharacterCount = info.GetInt32(nameof(_maxCharacterCount));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(_maxCharacterCount), _maxCharacterCount);
        }

        /// <summary>
        /// The longest text the parameter holds, as its specification gives it.
        /// </summary>
        public int MaxCharacterCount => _maxCharacterCount;

        /// <summary>
        /// A grid cell takes the width of its column.
        /// </summary>
        public bool AutoSizeValue => false;

        /// <summary>
        /// Counts a parameter as compatible only when its data type is a StringDescriptor.
        /// </summary>
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter =>
            CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(StringDescriptor));

        public override string ImageResourceKey => "StringTreeXAML";

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
            => GetSearchableProperties(ImageResourceKey, parents);

        public override void Specify(IGraphRenderer formatter)
        {
            // The rendered specification leaves out MaxCharacterCount, which comes from the
            // parameter's descriptor instead.
            formatter.RenderDataGridStringRow(ToolParameterName, Identifier, Units, ReadOnly, UpdateContinuously, UpdatePriority, GroupName, Description, IsShared);
        }

        protected override void SetParameterDescriptor(IParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr)
        {
            base.SetParameterDescriptor(paramDescriptor, descrPrvdr);
            // Any other descriptor, or a data type that is not a string, leaves the previous limit
            // unchanged; a limit of 20, for example, stays 20.
            if ((paramDescriptor as ParameterDescriptor)?.DataTypeDescriptor is StringDescriptor stringDescriptor)
            {
                _maxCharacterCount = stringDescriptor.MaxSize;
                // Signalled so anything bound to MaxCharacterCount picks up the new limit.
                SignalPropertyChanged(nameof(MaxCharacterCount));
            }
        }
    }
}
