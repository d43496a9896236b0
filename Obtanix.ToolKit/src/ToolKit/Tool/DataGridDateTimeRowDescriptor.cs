/*
 * Describes a data grid row bound to a date-time parameter, adding a date format and a time format
 * to the base row. Each format starts as the first supported format of its converter and changes
 * through setters that raise edit operations carrying the old and new values. Both formats are
 * carried by the copy constructor, binary serialization and JSON. The row narrows compatible
 * descriptors to those whose data type is WgTimeDescriptor and hands both formats to the renderer
 * in Specify.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
	[Serializable, JsonObject(MemberSerialization.OptOut)]
	public class DataGridDateTimeRowDescriptor : DataGridRowDescriptor, IDateTimeEditorDescriptor , INotifyPropertyChanged, ICompatibleTypesFilterProvider, IDeviceAssociate
	{
		#region Properties

		/// <summary>
		/// Initialized from the first entry of the supported list, so a new row, including one made
		/// by the JSON constructor, starts with that format until a stored value is applied.
		/// </summary>
		[JsonProperty(PropertyName = nameof(DateFormat))]
		private string _dateFormat = DateFormatConverter.SupportedDateFormats[0];

		[JsonProperty(PropertyName = nameof(TimeFormat))]
		private string _timeFormat = TimeFormatConverter.SupportedTimeFormats[0];

		public string TimeFormat
		{
			get => _timeFormat;
			set
			{
				// Built before the assignment, so the old format is still available to record.
				EditOperation<string> editOperation = new EditOperation<string>(this, nameof(TimeFormat), _timeFormat, value);
				_timeFormat = value;
				this.SignalPropertyChanged(editOperation);
			}
		}

		public string DateFormat
		{
			get => _dateFormat;
			set
			{
				EditOperation<string> editOperation = new EditOperation<string>(this, nameof(DateFormat), _dateFormat, value);
				_dateFormat = value;
				this.SignalPropertyChanged(editOperation);
			}
		}

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Both formats keep their initializer defaults here.
		/// </summary>
		public DataGridDateTimeRowDescriptor(ToolParameterName toolParameterName, IParameterDescriptor parameterDescriptor, IDescriptorProvider descrPrvdr, string label, Action endEditValueDelegate) 
			: base(toolParameterName, label, parameterDescriptor, descrPrvdr, endEditValueDelegate)
		{ }

		public DataGridDateTimeRowDescriptor(DataGridDateTimeRowDescriptor other) : base(other)
		{
			_dateFormat = other._dateFormat;
			_timeFormat = other._timeFormat;
		}

		[JsonConstructor]
		public DataGridDateTimeRowDescriptor() { }

		#endregion Constructors

		#region Serialization

		protected DataGridDateTimeRowDescriptor(SerializationInfo info, StreamingContext context) : base(info, context) 
		{
			// Values are read by key, so the order differing from GetObjectData does no harm; a
			// missing key throws.
			_timeFormat = info.GetString(nameof(_timeFormat));
			_dateFormat = info.GetString(nameof(_dateFormat));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue(nameof(_timeFormat), _timeFormat);
			info.AddValue(nameof(_dateFormat), _dateFormat);
		}

		#endregion Serialization


		#region ICompatibleTypesFilterProvider

		/// <summary>
		/// Narrows candidate descriptors to those whose data type is WgTimeDescriptor.
		/// </summary>
		public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter =>
			CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(WgTimeDescriptor));

		#endregion ICompatibleTypesFilterProvider


		#region IDataGridDescriptor

		public override string ImageResourceKey => "DateTimeTreeXAML";

		public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents) 
			=> GetSearchableProperties(ImageResourceKey, parents);

		public override void Specify(IGraphRenderer formatter)
		{
			// The date format comes before the time format in the renderer call.
			formatter.RenderDataGridDateTimeRow(ToolParameterName, Identifier, Units, ReadOnly, UpdateContinuously, UpdatePriority,
				GroupName, Description, IsShared, DateFormat, TimeFormat);
		}

		#endregion IDataGridDescriptor
	}
}
