/*
 * Describes one data grid row bound to a one-dimensional array parameter. It adds a number format
 * to the base row and keeps a concrete parameter descriptor in step with specification changes.
 * When specifications change, SpecificationChanged looks up the row's descriptor; only if it
 * differs does SetParameterDescriptor hand it to the base and then republish it through
 * ParameterDescriptor, whose change notice the row's view model reacts to. NumberFormat edits go
 * out as edit operations carrying the old and new value. The format travels through copying,
 * binary serialization and JSON, and the concrete descriptor is cloned on copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
	[Serializable, JsonObject(MemberSerialization.OptOut)]
	public class DataGridArrayRowDescriptor : DataGridRowDescriptor, ISpecificationChangeListener, ICompatibleTypesFilterProvider, IDeviceAssociate, IFormatable
	{
		/// <summary>
		/// Null until a descriptor has been set, and also null when the set descriptor is not a
		/// ParameterDescriptor instance, because SetParameterDescriptor casts with as.
		/// </summary>
		private ParameterDescriptor _paramDescriptor;

		[JsonProperty(PropertyName = nameof(NumberFormat))]
		private NumberFormat _numberFormat;
		public NumberFormat NumberFormat
		{
			get => _numberFormat;
			set
			{
				// The edit operation is built before the field is overwritten, so it captures the
				// old format alongside the new one.
				EditOperation<NumberFormat> editOperation = new EditOperation<NumberFormat>(this, nameof(NumberFormat), _numberFormat, value);
				_numberFormat = value;
				this.SignalPropertyChanged(editOperation);
			}
		}

		#region Constructors

		public DataGridArrayRowDescriptor(ToolParameterName toolParameterName, IParameterDescriptor parameterDescriptor, IDescriptorProvider descrPrvdr, string label, NumberFormat numberFormat, Action endEditValueDelegate) : base(toolParameterName, label, parameterDescriptor, descrPrvdr, endEditValueDelegate)
		{
            _numberFormat = numberFormat;
		}
		public DataGridArrayRowDescriptor(DataGridArrayRowDescriptor other) : base(other) 
		{
            _numberFormat = other._numberFormat;
            // A source with no descriptor leaves this one null; otherwise the copy gets its own
            // ParameterDescriptor rather than sharing the source's.
            if (other._paramDescriptor != null)
			{
				_paramDescriptor = new ParameterDescriptor(other._paramDescriptor);
			}
			
		}
		[JsonConstructor]
		public DataGridArrayRowDescriptor() { }
		

		#endregion Constructors

		#region Serialization

		protected DataGridArrayRowDescriptor(SerializationInfo info, StreamingContext context) : base(info, context) 
		{
            // Read under the same key that GetObjectData writes, so renaming the field changes the
            // stored key on both sides.
            _numberFormat = info.Get<NumberFormat>(nameof(_numberFormat));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

            info.AddValue(nameof(_numberFormat), _numberFormat);
		}
		#endregion Serialization

		#region IDataGridDescriptor

		public override string ImageResourceKey => "Array1DTreeXAML";

		public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents) 
			=> GetSearchableProperties(ImageResourceKey, parents);

		public override void Specify(IGraphRenderer formatter)
		{
			formatter.RenderDataGridArrayRow(ToolParameterName, Identifier, Units,
				ReadOnly, UpdateContinuously, UpdatePriority, GroupName, Description, IsShared, NumberFormat);
		}

		#endregion IDataGridDescriptor

		#region ISpecificationChangeListener

		public ParameterDescriptor ParameterDescriptor
		{
			get => _paramDescriptor;

			private set
			{
				_paramDescriptor = value;
				SignalPropertyChanged(nameof(ParameterDescriptor));
			}
		}

		protected override IParameterDescriptor GetParameterDescriptor(ParameterName parameterName, ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps)
		{
			// Keeps this row's device name, swaps in the requested parameter name, and then asks
			// the maps for an array descriptor specifically.
			ToolParameterName toolParameterName = new ToolParameterName(_toolParameterName.DeviceName, parameterName);
			return toolDeviceToSidSpecificationsMaps.ArrayDescriptor(toolParameterName);
		}

		public override void SpecificationChanged(ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, IUserMessages specificationChangedReport)
		{
			IParameterDescriptor paramDescriptor = toolDeviceToSidSpecificationsMaps.Descriptor(ToolParameterName);
			// A missing descriptor leaves the current one in place, and an equal one is skipped,
			// so no change notice or view model rebuild happens.
			if(paramDescriptor != null && !paramDescriptor.Equals(ParameterDescriptor))
			{
				// The maps object itself is passed on as the descriptor provider for the base
				// call.
				SetParameterDescriptor(paramDescriptor, toolDeviceToSidSpecificationsMaps);
			}
		}

		#endregion ISpecificationChangeListener

		#region ICompatibleTypesFilterProvider

		public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter =>
			CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(IArrayDescriptor));

		#endregion ICompatibleTypesFilterProvider

		#region DataBinding

		protected override void SetParameterDescriptor(IParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr)
		{
			// The base runs first; the property then raises its change notice for
			// ParameterDescriptor, which the view model uses to rebuild its array grid.
			base.SetParameterDescriptor(paramDescriptor, descrPrvdr);
			this.ParameterDescriptor = paramDescriptor as ParameterDescriptor;
		}
		#endregion
	}
}
