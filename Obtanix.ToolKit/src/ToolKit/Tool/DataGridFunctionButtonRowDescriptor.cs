using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Localize;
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
	/// <document title="Data Grid Row - Function Button">
	/// <p>A <see cref="DataGridRowDescriptor"/> allows for a special function button</p>
	/// </document>
	[Serializable]
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class DataGridFunctionButtonRowDescriptor : DataGridRowDescriptor, ISpecificationChangeListener, ICompatibleTypesFilterProvider, IDeviceAssociate
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="toolParameterName">Tool parameter name for this object.</param>
		/// <param name="functionDescriptor">Function descriptor.</param>
		/// <param name="descrPrvdr">Decriptor provider.</param>
		/// <param name="label">Label for this object.</param>
		/// <param name="endEditValueDelegate">End edit value action delegate.</param>
		public DataGridFunctionButtonRowDescriptor(
			ToolParameterName toolParameterName,
			FunctionDescriptor functionDescriptor,
			IDescriptorProvider descrPrvdr,
			String label,
			Action endEditValueDelegate
		) : base(toolParameterName, label, functionDescriptor, descrPrvdr, endEditValueDelegate)
		{ }

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="other"></param>
		public DataGridFunctionButtonRowDescriptor(DataGridFunctionButtonRowDescriptor other) : base(other)
		{
			_functionDescriptor = other._functionDescriptor;
			_confirmationMessage = LocalizedFunctionConfirmationMessage.Get(_confirmationMessage, FunctionDescriptor);
		}

		#region Single Argument Constructor

		/// <summary>
		/// Constructs a default instance for deserialization.
		/// </summary>
		[JsonConstructor]
		public DataGridFunctionButtonRowDescriptor()
		{
		}

		#endregion

		#region Serialization

		/// <summary>
		/// The function descriptor
		/// </summary>
		[JsonProperty(PropertyName = "FunctionDescriptor")]
		private FunctionDescriptor _functionDescriptor;

		/// <summary>
		/// The localized function confirmation message.
		/// </summary>
		[JsonProperty(PropertyName = "ConfirmationMessage")]
		private LocalizedFunctionConfirmationMessage _confirmationMessage;

		/// <summary>
		/// Constructs an instance from an object being deserialized.
		/// </summary>
		protected DataGridFunctionButtonRowDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			_functionDescriptor = info.Get<FunctionDescriptor>("_functionDescriptor");
			_confirmationMessage = info.Get<LocalizedFunctionConfirmationMessage>("_confirmationMessage");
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
			info.AddValue("_confirmationMessage", _confirmationMessage);
		}
		#endregion

		/// <summary>
		/// The function descriptor
		/// </summary>
		public FunctionDescriptor FunctionDescriptor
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

		/// <summary>
		/// Gets the confirmation message
		/// </summary>
		public LocalizedFunctionConfirmationMessage ConfirmationMessage
		{
			get { return _confirmationMessage; }
		}

		/// <inheritdoc/>
		public override void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
		{
			FunctionDescriptor newFunctionDescriptor = toolDeviceToSidSpecificationsMaps.FunctionDescriptor(ToolParameterName) as FunctionDescriptor;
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
			get { return CompatibleParameterDescriptorsProvider.FilterOnDataType(typeof(FunctionDescriptor)); }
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
			formatter.RenderDataGridFunctionButtonRow(ToolParameterName, Identifier, Units, ReadOnly, UpdateContinuously, UpdatePriority, GroupName, Description, IsShared, ConfirmationMessage);
		}

		/// <inheritdoc/>
		protected override void SetParameterDescriptor(IParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr)
		{
			base.SetParameterDescriptor(paramDescriptor, descrPrvdr);
			if (paramDescriptor is FunctionDescriptor) FunctionDescriptor = (FunctionDescriptor)paramDescriptor;
			_confirmationMessage = LocalizedFunctionConfirmationMessage.Get(_confirmationMessage, FunctionDescriptor);
		}
	}
}
