using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
	/// <summary>
	/// Represents a specialized function invocation grid row that uses a customized function button descriptor.
	/// </summary>
	/// <document title="Data Grid Row - Momentary Button">
	/// <p>A <see cref="DataGridRowDescriptor"/> allows for a special momentary function button</p>
	/// </document>
	[Serializable]
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class DataGridMomentaryButtonRowDescriptor : DataGridRowDescriptor, ISpecificationChangeListener, ICompatibleTypesFilterProvider, IDeviceAssociate
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="toolParameterName">Tool parameter name for this object.</param>
		/// <param name="functionDescriptor">The momentary function descriptor used to create this object.</param>
		/// <param name="descrPrvdr">Decriptor provider.</param>
		/// <param name="label">Label for this object.</param>
		/// <param name="endEditValueDelegate">End edit value action delegate.</param>
		public DataGridMomentaryButtonRowDescriptor(
			ToolParameterName toolParameterName,
			MomentaryFunctionDescriptor functionDescriptor,
			IDescriptorProvider descrPrvdr,
			String label,
			Action endEditValueDelegate
		) : base(toolParameterName, label, functionDescriptor, descrPrvdr, endEditValueDelegate)
		{ }

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="other"></param>
		public DataGridMomentaryButtonRowDescriptor(DataGridMomentaryButtonRowDescriptor other) : base(other)
		{
			_functionDescriptor = other._functionDescriptor;
		}

		#region Single Argument Constructor

		/// <summary>
		/// Constructs a default instance for deserialization.
		/// </summary>
		[JsonConstructor]
		public DataGridMomentaryButtonRowDescriptor()
		{
		}

		#endregion

		#region Serialization

		/// <summary>
		/// The function descriptor
		/// </summary>
		[JsonProperty(PropertyName = "FunctionDescriptor")]
		private MomentaryFunctionDescriptor _functionDescriptor;

		/// <summary>
		/// Constructs an instance from an object being deserialized.
		/// </summary>
		protected DataGridMomentaryButtonRowDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			_functionDescriptor = info.Get<MomentaryFunctionDescriptor>("_functionDescriptor");
		}

		/// <summary>
		/// Provides name-value pairs for the object being serialized.
		/// </summary>
		/// <param name="info">The SerializationInfo to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("_functionDescriptor", _functionDescriptor);
		}
		#endregion

		/// <summary>
		/// The function descriptor
		/// </summary>
		public MomentaryFunctionDescriptor FunctionDescriptor
		{
			get => _functionDescriptor;
			private set
			{
				_functionDescriptor = value;
				SignalPropertyChanged("FunctionDescriptor");
			}
		}

		/// <summary>
		/// Gets the new parameter descriptor for <paramref name="parameterName"/>.
		/// </summary>
		/// <param name="parameterName"></param>
		/// <param name="toolDeviceToSidSpecificationsMaps"></param>
		protected override IParameterDescriptor GetParameterDescriptor(ParameterName parameterName, ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps)
		{
			ToolParameterName newToolParameterName = new ToolParameterName(_toolParameterName.DeviceName, parameterName);
			return toolDeviceToSidSpecificationsMaps.FunctionDescriptor(newToolParameterName) as IParameterDescriptor;
		}

		/// <inheritdoc/>
		public override void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
		{
			MomentaryFunctionDescriptor newFunctionDescriptor = toolDeviceToSidSpecificationsMaps.FunctionDescriptor(ToolParameterName) as MomentaryFunctionDescriptor;
			if (newFunctionDescriptor != null)
			{
				SetParameterDescriptor(newFunctionDescriptor, toolDeviceToSidSpecificationsMaps);
			}
		}

		/// <summary>
		/// Instance delegate that determines if a given parameter descriptor is compatible with the current content of this reference.
		/// </summary>
		public Func<IParameterDescriptor, Boolean> CompatibleDescriptorFilter
		{
			get { return CompatibleParameterDescriptorsProvider.FilterOnDataType(typeof(MomentaryFunctionDescriptor)); }
		}

		/// <summary>
		/// The resource key for the image associated with this description type.
		/// </summary>
		public override String ImageResourceKey
		{
			get { return "GearWheelsTreeXAML"; }
		}

		/// <inherit />
		public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
		{
			return GetSearchableProperties(ImageResourceKey, parents);
		}

		/// <inheritdoc />
		public override void Specify(IGraphRenderer formatter)
		{
			formatter.RenderDataGridMomentaryButtonRow(ToolParameterName, Identifier, Units, ReadOnly, UpdateContinuously, UpdatePriority, GroupName, Description, IsShared);
		}

		/// <inheritdoc/>
		protected override void SetParameterDescriptor(IParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr)
		{
			base.SetParameterDescriptor(paramDescriptor, descrPrvdr);
			if (paramDescriptor is MomentaryFunctionDescriptor) FunctionDescriptor = (MomentaryFunctionDescriptor)paramDescriptor;
		}
	}
}
