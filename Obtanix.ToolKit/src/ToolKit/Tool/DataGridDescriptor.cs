namespace Obtanix.ToolKit.Tool
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Obtanix.DataAccess;
    using Obtanix.DataAccess.Serialization;
    using Obtanix.DataSerialization;
    using Obtanix.Localize;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.ToolKit.Tool.UndoRedo;
    using Obtanix.ToolKit.ToolGraph;
    using Obtanix.Utility;

    /// <summary>
    /// The data grid control node of the tool graph.
    /// </summary>
    [Serializable]
	[JsonObject(MemberSerialization.OptIn)]
    public class DataGridDescriptor : Node, IControlDescriptor
	{
		#region Member Variables

		[JsonProperty(PropertyName = "Bounds")]
		private SerializableBounds _bounds = new SerializableBounds(0, 0, 396, 315);

		[JsonProperty(PropertyName = "UpdatePriority")]
		[JsonConverter(typeof(StringEnumConverter))]
		private Priority _updatePriority = Priority.Medium;

		/// <summary>
		/// The cached rows of this data grid.
		/// </summary>
		private ObservableCollection<DataGridRowDescriptor> _rows;

        /// <summary>
        /// Configuration of the columns
        /// </summary>
        [JsonProperty(PropertyName = "ColumnsConfiguration")]
		private DataGridColumnsConfiguration _columnsConfiguration = new DataGridColumnsConfiguration();

        /// <summary>
        /// Indicates whether children are being added or removed in bulk, so the cached rows are not updated per child.
        /// </summary>
        private bool _addingRowsInProgress;
		#endregion Member Variables

		#region Events

		/// <summary>
		/// Event that gets raised whenever a AddingOrRemovingChildren operation was started.
		/// </summary>
		public event Action AddingOrRemovingChildrenStarted;

		/// <summary>
		/// Event that gets raised whenever a AddingOrRemovingChildren operation has finished.
		/// </summary>
		public event Action AddingOrRemovingChildrenFinished;

		#endregion Events

		#region Constructors and Serialization

		/// <summary>
        /// Initializes a new instance of the <see cref="DataGridDescriptor" /> class.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <param name="columnsConfiguration">Configuration of the table columns.</param>
        public DataGridDescriptor(DataGridDescriptor descriptor, DataGridColumnsConfiguration columnsConfiguration)
		{
			this._bounds = descriptor._bounds;
			this._updatePriority = descriptor._updatePriority;
            this._columnsConfiguration = columnsConfiguration;
            // Rows are deep copied so the new grid never shares row nodes with the source grid.
            foreach (DataGridRowDescriptor dataGridRowDescriptor in descriptor.Rows)
			{
				this.AddChild(dataGridRowDescriptor.DeepCopy<DataGridRowDescriptor>());
			}
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="DataGridDescriptor"/> class.
        /// </summary>
        /// <param name="columnsConfiguration">Configuration of the columns.</param>
        public DataGridDescriptor(DataGridColumnsConfiguration columnsConfiguration)
        {
            this._columnsConfiguration = columnsConfiguration;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="DataGridDescriptor" /> class.
		/// </summary>
		/// <param name="descriptor">The descriptor.</param>
		private DataGridDescriptor(DataGridDescriptor descriptor)
            : this(descriptor, descriptor._columnsConfiguration.DeepCopy())
        {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="DataGridDescriptor" /> class.
		/// This constructor is needed to deserialize this instance.
		/// </summary>
		[JsonConstructor]
		public DataGridDescriptor()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataGridDescriptor" /> class.
		/// This constructor is needed to deserialize this instance.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">Contextual information about the source or destination.</param>
		protected DataGridDescriptor(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DocumentSerializationContext documentContext = context.Context as DocumentSerializationContext;
			this._bounds = info.Get<SerializableBounds>("Bounds");
			this._updatePriority = info.Get<Priority>("UpdatePriority");

            // Older binary data may lack this entry; the field then keeps its new default
            // configuration.
            if (info.Exists("ColumnsConfiguration"))
            {
                this._columnsConfiguration = info.Get<DataGridColumnsConfiguration>("ColumnsConfiguration");
            }

            if (documentContext != null)
			{
				// Help information is added only after the whole document is deserialized, when
				// the rest of the graph is available.
				documentContext.DeserializationFinished += this.BinaryDeserializationFinished;
			}
		}

		/// <summary>
		/// Deserialized method for JSON added because the constructor was not called
		/// when deserializing.
		/// </summary>
		/// <param name="context">The streaming context of the deserialization.</param>
		[OnDeserialized]
		public void Deserialized(StreamingContext context)
		{
			// The JSON path does not run the serialization constructor, so help information is
			// added here instead.
			if (context.UsingJsonSerialization())
			{
				this.AddHelpInformationDescriptor();
			}
		}

		/// <summary>
		/// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with the data needed to serialize the tool graph node.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> to populate with data. </param>
		/// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization. </param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

            info.AddValue("Bounds", this._bounds);
			info.AddValue("UpdatePriority", this._updatePriority);
		    info.AddValue("ColumnsConfiguration", this._columnsConfiguration);
        }

		/// <summary>
		/// Called when the deserialization process finished.
		/// </summary>
		/// <param name="context">A <see cref="T:Obtanix.DataAccess.Serialization.DocumentSerializationContext" /> providing information when serializing a document.</param>
		private void BinaryDeserializationFinished(DocumentSerializationContext context)
		{
			this.AddHelpInformationDescriptor();
		}

		#endregion Constructors and Serialization

		#region Dependency Properties

		/// <summary>
		/// Gets or sets the ColumnsConfiguration.
		/// </summary>
		public DataGridColumnsConfiguration ColumnsConfiguration
        {
            get { return this._columnsConfiguration; }
            set
            {
                this._columnsConfiguration = value;
                this.SignalPropertyChanged("ColumnsConfiguration");
            }
        }

        /// <summary>
        /// Gets or sets the Priority property.
        /// </summary>
        public Priority UpdatePriority
		{
			get
			{
				return this._updatePriority;
			}

			set
			{
				// The operation is built before the field changes so it captures both the old and
				// the new value.
				EditOperation<Priority> editOperation = new EditOperation<Priority>(this, "UpdatePriority", this._updatePriority, value);
				this._updatePriority = value;
				this.SignalPropertyChanged(editOperation);
			}
		}

		/// <summary>
		/// Gets or sets the Location property.
		/// </summary>
		public SerializablePoint Location
		{
			get
			{
				return this._bounds.Location;
			}

			set
			{
				// The operation captures the old bounds and new bounds built from the new location
				// and current size.
				EditBoundsOperation editOperation = new EditBoundsOperation(this, "Location", this._bounds, new SerializableBounds(value, this.Size));
				this._bounds.Location = value;
				this.SignalPropertyChanged(editOperation);
			}
		}

		/// <summary>
		/// Gets or sets the Size property.
		/// </summary>
		public SerializableSize Size
		{
			get
			{
				return this._bounds.Size;
			}

			set
			{
				// Same as Location: the new bounds keep the current location with the new size.
				EditBoundsOperation editOperation = new EditBoundsOperation(this, "Size", this._bounds, new SerializableBounds(this.Location, value));
				this._bounds.Size = value;
				this.SignalPropertyChanged(editOperation);
			}
		}

		/// <summary>
		/// Gets the Rows property.
		/// </summary>
		public ObservableCollection<DataGridRowDescriptor> Rows
		{
			get
			{
				if (this._rows == null)
				{
					this._rows = new ObservableCollection<DataGridRowDescriptor>(this.Children.Where(node => node is DataGridRowDescriptor).Cast<DataGridRowDescriptor>());
				}

				return this._rows;
			}
		}

		#endregion Dependency Properties

		#region Convenient Properties

		/// <summary>
		/// Gets the RowsByGroup property.
		/// </summary>
		public Dictionary<LocalizedString, List<DataGridRowDescriptor>> RowsByGroup
		{
			get
			{
				var rowsByGroup = new Dictionary<LocalizedString, List<DataGridRowDescriptor>>();
				// Rows are ordered by group name before grouping, so the dictionary's keys come
				// out alphabetical and each group keeps its rows' relative order.
				foreach (var rowDescriptor in Rows.OrderBy(r => r.GroupName.ToString()))
				{
					if (rowsByGroup.ContainsKey(rowDescriptor.GroupName))
					{
						rowsByGroup[rowDescriptor.GroupName].Add(rowDescriptor);
					}
					else
					{
						rowsByGroup.Add(rowDescriptor.GroupName, new List<DataGridRowDescriptor> { rowDescriptor });
					}
				}

				return rowsByGroup;
			}
		}

        /// <summary>
        /// Gets the first group that our rows are grouped into.
        /// </summary>
        public LocalizedString FirstOrDefaultSortableGroup
        {
            get
            {
                var sortableGroups = this.RowsByGroup.Where(kvp => kvp.Value.Count > 1);
                // A group counts as sortable only with two or more rows; null is returned when no
                // group qualifies.
                return sortableGroups.Count() > 0 ? sortableGroups.FirstOrDefault().Key : null;
            }
        }

		/// <summary>
		/// Gets the rows that have sortable groups, in other words greater than one row
		/// </summary>
		public IEnumerable<LocalizedString> SortableGroups
		{
			get
			{
				var sortableGroups = this.RowsByGroup.Where(kvp => kvp.Value.Count > 1);
				return sortableGroups.Count() > 0 ? sortableGroups.Select(kvp => kvp.Key) : new List<LocalizedString>();
			}
		}

		/// <summary>
		/// Gets an alphabetical list of the different groups of the rows in this grid.
		/// </summary>
		public IEnumerable<LocalizedString> Groups
		{
			get
			{
				return this.Rows.Select(rowDescriptor => rowDescriptor.GroupName).Distinct().OrderBy(group => group.ToString());
			}
		}

		/// <summary>
		/// Gets the DefaultPropertyName property. This is used to name the node when it is added to the Tool Graph.
		/// </summary>
		public string DefaultPropertyName
		{
			get
			{
				return null;
			}
		}

		#endregion Convenient Properties

		#region Overridden Properties

		/// <summary>
		/// Gets a value indicating whether the Children property can be swapped on the tool graph
		/// </summary>
		public override bool ChildrenCanBeMoved
		{
			get { return true; }
		}

		#endregion Overridden Properties

		#region Public Methods

		/// <summary>
		/// Starts the operation of adding or removing children.
		/// </summary>
		public void BeginAddingOrRemovingChildren()
		{
            this.AddingOrRemovingChildrenStarted?.Invoke();
			// While the flag is set, AddChild skips the cached rows; EndAddingOrRemovingChildren
			// rebuilds them once.
			this.SuspendChildrenOrParentsChangedNotificatons();
            _addingRowsInProgress = true;
		}

        /// <summary>
        /// Ends the operation of adding or removing children. 
        /// </summary>
        public void EndAddingOrRemovingChildren()
        {
            // Finished is raised before notifications resume and before the cache is reset.
            this.AddingOrRemovingChildrenFinished?.Invoke();
			this.ResumeChildrenOrParentsChangedNotifications();
            _addingRowsInProgress = false;

            // Dropping the cache makes the next Rows read rebuild it from Children after the bulk
            // change.
            this._rows = null;
			this.SignalPropertyChanged("Rows");
        }

		/// <summary>
		/// Adds the child.
		/// </summary>
		/// <param name="child">The child.</param>
		public override void AddChild(IToolGraphNode child)
		{
			base.AddChild(child);

		    if (!_addingRowsInProgress)
		    {
		        var dataGridRowDescriptor = child as DataGridRowDescriptor;
		        // The Contains check stops a row already in the cache from being listed twice.
		        if (dataGridRowDescriptor != null && !this.Rows.Contains(dataGridRowDescriptor))
		        {
		            this.Rows.Add(dataGridRowDescriptor);
		        }
            }
		}

		/// <summary>
		/// Removes the child.
		/// </summary>
		/// <param name="child">The child.</param>
		public override void RemoveChild(IToolGraphNode child)
		{
			base.RemoveChild(child);
			var dataGridRowDescriptor = child as DataGridRowDescriptor;
			if (dataGridRowDescriptor != null)
			{
				this.Rows.Remove(dataGridRowDescriptor);
			}
		}

		/// <summary>
		/// Checks if the child can be moved up.
		/// </summary>
		/// <param name="child">The child to check.</param>
		/// <returns><c>true</c> if the child is not the first row of its group; otherwise, <c>false</c>.</returns>
		public override bool CanMoveChildUp(IToolGraphNode child)
		{
			var rowDescriptor = child as DataGridRowDescriptor;

			// Position is taken within the row's own group, so a row can only move up inside its
			// group; a row not in the grid gives index -1 and counts as movable.
			return (rowDescriptor != null) && this.Rows.Where(r => r.GroupName.Equals(rowDescriptor.GroupName)).ToList().IndexOf(rowDescriptor) != 0;
		}

		/// <summary>
		/// Moves the child up.
		/// </summary>
		/// <param name="child">The child to move.</param>
		public override void MoveChildUp(IToolGraphNode child)
		{
			this.MoveChildByIncrement(child, -1);
		}

		/// <summary>
		/// Checks if the children can be moved up.
		/// </summary>
		/// <param name="children">The children to check.</param>
		/// <returns><c>true</c> if every child can be moved up; otherwise, <c>false</c>.</returns>
		public override bool CanMoveChildrenUp(IToolGraphNode[] children)
		{
			foreach (IToolGraphNode child in children)
			{
				if (!this.CanMoveChildUp(child))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Checks if the children can be moved down.
		/// </summary>
		/// <param name="children">The children to check.</param>
		/// <returns><c>true</c> if every child can be moved down; otherwise, <c>false</c>.</returns>
		public override bool CanMoveChildrenDown(IToolGraphNode[] children)
		{
			foreach (IToolGraphNode child in children)
			{
				if (!this.CanMoveChildDown(child))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Checks if the child can be moved down.
		/// </summary>
		/// <param name="child">The child to check.</param>
		/// <returns><c>true</c> if the child is not the last row of its group; otherwise, <c>false</c>.</returns>
		public override bool CanMoveChildDown(IToolGraphNode child)
		{
			var rowDescriptor = child as DataGridRowDescriptor;

			if (rowDescriptor != null)
			{
				List<DataGridRowDescriptor> dataGridRowDescriptors = this.Rows.Where(r => r.GroupName.Equals(rowDescriptor.GroupName)).ToList();
				// A row absent from the grid gives -1, which differs from Count - 1 unless the
				// group is empty, so it counts as movable.
				return dataGridRowDescriptors.IndexOf(rowDescriptor) != dataGridRowDescriptors.Count - 1;
			}

			return false;
		}

		/// <summary>
		/// Moves the child down.
		/// </summary>
		/// <param name="child">The child to move.</param>
		public override void MoveChildDown(IToolGraphNode child)
		{
			this.MoveChildByIncrement(child, 1);
		}

		/// <summary>
		/// Moves the children up.
		/// </summary>
		/// <param name="children">The children to move.</param>
		public override void MoveChildrenUp(IToolGraphNode[] children)
		{
			if (!this.CanMoveChildrenUp(children))
			{
				return;
			}

			// Moved in sorted order so each row moves into a slot that the row before it has
			// already vacated.
			List<IToolGraphNode> sortedChildrenOfType = this.GetSortedChildrenOfType<DataGridRowDescriptor>(children);

			foreach (IToolGraphNode child in sortedChildrenOfType)
			{
				this.MoveChildUp(child);
			}
		}

		/// <summary>
		/// Moves the children down.
		/// </summary>
		/// <param name="children">The children to move.</param>
		public override void MoveChildrenDown(IToolGraphNode[] children)
		{
			if (!this.CanMoveChildrenDown(children))
			{
				return;
			}

			List<IToolGraphNode> sortedChildrenOfType = this.GetSortedChildrenOfType<DataGridRowDescriptor>(children);

			// for down we must backwards
			sortedChildrenOfType.Reverse();

			foreach (IToolGraphNode child in sortedChildrenOfType)
			{
				this.MoveChildDown(child);
			}
		}

		/// <summary>
		/// Determines whether this instance can parent the specified child.
		/// </summary>
		/// <param name="child">The child to check.</param>
		/// <returns>
		///   <c>true</c> if this instance can parent the specified child; otherwise, <c>false</c>.
		/// </returns>
		public override bool CanPasteChild(IToolGraphNode child)
		{
			var dataGridRowDescriptor = child as DataGridRowDescriptor;
			return dataGridRowDescriptor != null && !this.ContainsRow(dataGridRowDescriptor);
		}

		/// <summary>
		/// Sets the index of the row.
		/// </summary>
		/// <param name="rowDescriptor">The row descriptor.</param>
		/// <param name="index">The index.</param>
		public void SetRowIndex(DataGridRowDescriptor rowDescriptor, int index)
		{
			int itemIndex = this.Rows.IndexOf(rowDescriptor);
			// The cached rows and the Children order are both updated so they stay in the same
			// relative order.
			this.Rows.Move(itemIndex, index);
			List<DataGridRowDescriptor> rows = this.Children.OfType<DataGridRowDescriptor>().ToList();

			// The index counts rows only, so it is mapped to the position of that row among all
			// children, which can include other nodes.
			this.MoveChild(rowDescriptor, this.Children.IndexOf(rows[index]));
		}

		/// <summary>
		/// Determines whether we are able to parent or not.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns><c>true</c> if the node is a supported data grid row; otherwise, <c>false</c>.</returns>
		public override bool CanParent(IToolGraphNode node)
		{
			return (node is DataGridArrayRowDescriptor) || (node is DataGridStringRowDescriptor) || (node is DataGridEnumerationRowDescriptor) ||
				(node is DataGridNumericRowDescriptor) || (node is DataGridDateTimeRowDescriptor);
		}

		/// <summary>
		/// Determines whether a set of <see cref="IParameterDescriptor"/>s can be parented by this instance.
		/// </summary>
		/// <param name="descriptors">The descriptors to check.</param>
		/// <returns>
		///   <c>true</c> if the set can be parented; <c>false</c> otherwise.
		/// </returns>
		public bool CanParent(IDictionary<ToolParameterName, IParameterDescriptor> descriptors)
		{
			// A set is refused outright if any of its parameters already has a row, even if the
			// others are new.
			if (descriptors.Any(
				descriptorKvp => this.Rows.Any(row => row.ParameterName.Equals(descriptorKvp.Value.Name))))
			{
				// there already exists a row for one of the descriptors
				return false;
			}

			return descriptors.All(descriptorKvp => CanParent(descriptorKvp.Value));
		}

		/// <summary>
		/// Determines whether the specified <see cref="IParameterDescriptor"/> can be parented by this instance.
		/// </summary>
		/// <param name="descriptor">The descriptor to check.</param>
		/// <returns>
		///   <c>true</c> if the descriptor can be parented; <c>false</c> otherwise.
		/// </returns>
		public static bool CanParent(IParameterDescriptor descriptor)
		{
            ParameterDescriptor paramDescriptor;

            // Plain parameters qualify by data type; function and momentary function descriptors
            // qualify regardless of data type.
            return ((paramDescriptor = descriptor as ParameterDescriptor) != null &&
                (paramDescriptor.DataTypeDescriptor is INumericDescriptor ||
                paramDescriptor.DataTypeDescriptor is BooleanDescriptor ||
                paramDescriptor.DataTypeDescriptor is ArrayDescriptor ||
                paramDescriptor.DataTypeDescriptor is StringDescriptor ||
                paramDescriptor.DataTypeDescriptor is WgTimeDescriptor))
                || descriptor is FunctionDescriptor || descriptor is MomentaryFunctionDescriptor;
		}

		#endregion Public Methods

		#region Overridden Methods

		/// <summary>
		/// If any children(s) need to be positioned, resized, or any IconNodeDescriptor properties set.
		/// </summary>
		/// <param name="formatter">The ToolGraphFormatter needed for the specify</param>
		public override void Specify(IGraphRenderer formatter)
		{
			formatter.RenderDataGrid(this.Location, this.Size, this.IsShared, this.UpdatePriority, this.ColumnsConfiguration);
		}

		#endregion Overridden Methods

		#region Private Methods

		/// <summary>
		/// Moves the child by increment.
		/// </summary>
		private void MoveChildByIncrement(IToolGraphNode child, int increment)
		{
			var dataGridRowDescriptor = child as DataGridRowDescriptor;
			if (dataGridRowDescriptor != null) 
			{
				int itemIndex = this.Rows.IndexOf(dataGridRowDescriptor);
				// The caller must ensure the target index is in range; CanMoveChildUp and
				// CanMoveChildDown only check the position within the group.
				this.Rows.Move(itemIndex, itemIndex + increment);

				List<IToolGraphNode> rows = this.Children.Where(node => node is DataGridRowDescriptor).ToList();
				// The neighbour is found among row children only, then mapped to its index in
				// Children, so non-row children between rows are stepped over.
				this.MoveChild(child, this.Children.IndexOf(rows[rows.IndexOf(child) + increment]));
			}
		}

		/// <summary>
		/// Determines whether is contains row.
		/// </summary>
		/// <param name="rowDescriptor">The row descriptor.</param>
		/// <returns><c>true</c> if a row for the same parameter already exists; otherwise, <c>false</c>.</returns>
		private bool ContainsRow(DataGridRowDescriptor rowDescriptor)
		{
			// A row matches either as the same instance or by the same tool parameter name, so
			// pasting a copy of an existing row is refused.
			return this.Rows.FirstOrDefault(rowDesc => rowDesc == rowDescriptor || rowDesc.ToolParameterName.Equals(rowDescriptor.ToolParameterName)) != null;
		}

		#endregion Private Methods
	}
}
