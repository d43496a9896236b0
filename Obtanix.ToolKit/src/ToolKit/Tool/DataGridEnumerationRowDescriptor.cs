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
	/// Represents an enumeration-based data grid row.
	/// </summary>
	/// <document title="Data Grid Row - Enumeration">
	/// <p>An enumeration-based <see cref="!:DataGridRowDescriptor">data grid row</see> is typically
	/// used to represent enumerated integer parameters or boolean parameters that includes a set of 
	/// user-relevant descriptions for each possible value.</p>
	/// </document>
	[Serializable]
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class DataGridEnumerationRowDescriptor : DataGridRowDescriptor, ICompatibleTypesFilterProvider, IDeviceAssociate
	{
		/// <summary>
		/// The tool descriptor of the enumeration set modeled in the tool.
		/// </summary>
		[JsonProperty(PropertyName = "Enumeration")]
		private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;

		/// <summary>
		/// The resource key for the image associated with this description type.
		/// </summary>
		private String _imageResourceKey = "DataGridTreeXAML";

		public DataGridEnumerationRowDescriptor(ToolParameterName toolParameterName, IParameterDescriptor parameterDescriptor, IDescriptorProvider descrPrvdr, String label, Action endEditValueDelegate)
			: base(toolParameterName, label, parameterDescriptor, descrPrvdr, endEditValueDelegate)
		{
		}

		public DataGridEnumerationRowDescriptor(DataGridEnumerationRowDescriptor other)
			: base(other)
		{
			UnsubscribeEnumerationChanged();
			_enumeration = other._enumeration;
			SubscribeEnumerationChanged();
			_imageResourceKey = other._imageResourceKey;
		}

		/// <inheritdoc/>
		public override void Dispose()
		{
			UnsubscribeEnumerationChanged();
			base.Dispose();
		}

		#region Single Argument Constructor

		/// <summary>
		/// Constructs a default instance for deserialization.
		/// </summary>
		[JsonConstructor]
		public DataGridEnumerationRowDescriptor()
		{
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Constructs an instance from an object being deserialized.
		/// </summary>
		protected DataGridEnumerationRowDescriptor(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			_enumeration = info.Get<LocalizedEnumeration>("_enumeration");
		}

		/// <summary>
		/// Provides name-value pairs for the object being serialized.
		/// </summary>
		/// <param name="info">The SerializationInfo to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("_enumeration", _enumeration);
		}

		#endregion

		/// <summary>
		/// The tool descriptor of the enumeration set modeled in the tool.
		/// </summary>
		public LocalizedEnumeration Enumeration
		{
			get { return _enumeration; }
			set
			{
				_enumeration = value;
				SignalPropertyChanged("Enumeration");
			}
		}

		/// <inheritdoc/>
		public override void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
		{
			ParameterDescriptor newParameterDescriptor = toolDeviceToSidSpecificationsMaps.ParameterDescriptor(ToolParameterName);
			if (newParameterDescriptor != null)
			{
				SetParameterDescriptor(newParameterDescriptor, toolDeviceToSidSpecificationsMaps);
			}
		}

		/// <summary>
		/// Instance delegate that determines if a given parameter descriptor is compatible with the current content of this reference.
		/// </summary>
		public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
		{
			get { return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(EnumeratedIntegerDescriptor), typeof(BooleanDescriptor)); }
		}

		/// <summary>
		/// The resource key for the image associated with this description type.
		/// </summary>
		public override String ImageResourceKey
		{
			get { return _imageResourceKey; }
		}

		/// <summary>
		/// Gets a resource key for the image associated with the given descriptor.
		/// </summary>
		/// <param name="parameterDescriptor">A descriptor for the displayed parameter.</param>
		private String GetImageResourceKey(IParameterDescriptor parameterDescriptor)
		{
			if (parameterDescriptor is ParameterDescriptor)
			{
				IDataTypeDescriptor dataDescriptor = ((ParameterDescriptor)parameterDescriptor).DataTypeDescriptor;
				if (dataDescriptor is BooleanDescriptor)
				{
					return "BooleanTreeXAML";
				}

				if (dataDescriptor is EnumeratedIntegerDescriptor)
				{
					return "EnumTreeXAML";
				}
			}
			return "DataGridTreeXAML";
		}

		/// <inherit />
		public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
		{
			return GetSearchableProperties(_imageResourceKey, parents);
		}

		/// <inheritdoc />
		public override void Specify(IGraphRenderer formatter)
		{
			formatter.RenderDataGridEnumerationRow(ToolParameterName, Identifier, Units, ReadOnly, UpdateContinuously, UpdatePriority, GroupName, Description, IsShared);
		}

		/// <inheritdoc/>
		/// <param name="paramDescriptor"></param>
		/// <param name="descrPrvdr"></param>
		protected override void SetParameterDescriptor(IParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr)
		{
			base.SetParameterDescriptor(paramDescriptor, descrPrvdr);
			ParameterDescriptor parameterDescriptor = paramDescriptor as ParameterDescriptor;
			if (parameterDescriptor == null) return;

			if (!Object.Equals(LocalizedEnumeration.Get(Enumeration, parameterDescriptor), Enumeration))
			{
				UnsubscribeEnumerationChanged();
				Enumeration = LocalizedEnumeration.Get(Enumeration, parameterDescriptor);
				SubscribeEnumerationChanged();
			}
			_imageResourceKey = GetImageResourceKey(parameterDescriptor);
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
			SignalPropertyChanged("Enumeration");
		}
	}
}
