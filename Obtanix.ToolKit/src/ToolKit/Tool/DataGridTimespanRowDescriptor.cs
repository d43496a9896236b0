/*
 * Describes a grid row for a time parameter of type Normal, a duration rather than a time of day.
 * It adds no state to DataGridRowDescriptor, so its copy and deserializing constructors only pass
 * through to the base class. Its own part is the image key, the searchable properties built from
 * that key, and the time span specification it renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// Grid row for a duration parameter (a time that is not a date), shown and edited as a time
    /// span.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class DataGridTimespanRowDescriptor : DataGridRowDescriptor, ICompatibleTypesFilterProvider, IDeviceAssociate
    {
        /// <summary>
        /// DataGridRowDescriptorFactory builds this row for every WgTimeDescriptor whose type is
        /// not TimeOfDay.
        /// </summary>
        public DataGridTimespanRowDescriptor(ToolParameterName toolParameterName, IParameterDescriptor parameterDescriptor, IDescriptorProvider descrPrvdr, string label, Action endEditValueDelegate)
            : base(toolParameterName, label, parameterDescriptor, descrPrvdr, endEditValueDelegate)
        {
        }

        public DataGridTimespanRowDescriptor(DataGridTimespanRowDescriptor other)
            : base(other)
        {
        }

        [JsonConstructor]
        public DataGridTimespanRowDescriptor()
        {
        }

        /// <summary>
        /// Nothing extra to read; all serialized state is read by the base constructor.
        /// </summary>
        protected DataGridTimespanRowDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Durations only: a time parameter that holds a date and time takes a date-time row.
        /// </summary>
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter =>
            descriptor => ((descriptor as ParameterDescriptor)?.DataTypeDescriptor as WgTimeDescriptor)?.Type == WgTimeDescriptor.WgTimeType.Normal;

        /// <summary>
        /// Key of the image resource for this row, also passed on to the searchable properties
        /// below.
        /// </summary>
        public override string ImageResourceKey => "TimeSpanTreeXAML";

        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
            => GetSearchableProperties(ImageResourceKey, parents);

        /// <summary>
        /// Renders the same settings as the string row, through the renderer's time span method
        /// instead.
        /// </summary>
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderDataGridTimespanRow(ToolParameterName, Identifier, Units, ReadOnly, UpdateContinuously, UpdatePriority, GroupName, Description, IsShared);
        }
    }
}
