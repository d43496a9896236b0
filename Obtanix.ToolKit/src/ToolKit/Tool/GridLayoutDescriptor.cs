/*
 * Describes a grid layout node made of ordered lists of row and column descriptors. Each child
 * control records its cell in GridLayoutProperties attached to that child. When a child is added
 * with a target row and column, indices past the end are moved to the last row or column. An
 * optional ParameterNameSynchronizer groups children that implement IParameterNameSynchronizer: it
 * is created on demand, shrinks as those children are removed, and is dropped when empty. State is
 * saved through Newtonsoft.Json opt-in fields and through ISerializable, and some binary documents
 * rebuild the synchronizer from the children once deserialization finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.ToolKit.Interfaces;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Rows and columns hold only size descriptors; which cell a child occupies is stored in that
    /// child's GridLayoutProperties, not in these lists.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class GridLayoutDescriptor : Node, IControlDescriptor, IParameterNameSynchronizable
    {
        /// <summary>
        /// Null whenever no synchronization is set up, which is why Dispose, RemoveChild and
        /// GetObjectData each check for it.
        /// </summary>
        [JsonProperty(PropertyName = "ParameterNameSynchronizer")]
        private ParameterNameSynchronizer _parameterNameSynchronizer;

        [JsonProperty(PropertyName = "LayoutProperties")]
        private object _layoutProperties;

        [JsonProperty(PropertyName = "Rows")]
        private readonly List<GridRowDescriptor> _rows = new List<GridRowDescriptor>();

        [JsonProperty(PropertyName = "Columns")]
        private readonly List<GridColumnDescriptor> _columns = new List<GridColumnDescriptor>();

        /// <summary>
        /// At least one row and one column always exist, because the first of each is added before
        /// the loops, which start at 1. So (3, 2) gives 3 rows and 2 columns, and (0, 0) still
        /// gives 1 and 1.
        /// </summary>
        public GridLayoutDescriptor(int rowCount, int columnCount)
        {
            _rows.Add(new GridRowDescriptor());
            _columns.Add(new GridColumnDescriptor());

            for(var i = 1; i < rowCount; i++)
            {
                _rows.Add(new GridRowDescriptor());
            }

            for(var j = 1; j < columnCount; j++)
            {
                _columns.Add(new GridColumnDescriptor());
            }
        }

        public override void Dispose()
        {
            // Clearing the field after disposal means a second Dispose call skips it through the
            // null-conditional call.
            _parameterNameSynchronizer?.Dispose();
            _parameterNameSynchronizer = null;
            base.Dispose();
        }

        /// <inheritdoc />
        [JsonConstructor]
        public GridLayoutDescriptor() { }

        /// <inheritdoc />
        protected GridLayoutDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // These keys must match the ones GetObjectData writes, since both use the same nameof
            // names.
            _rows = info.Get<List<GridRowDescriptor>>(nameof(_rows));
            _columns = info.Get<List<GridColumnDescriptor>>(nameof(_columns));
            _layoutProperties = info.Get<object>(nameof(_layoutProperties));

            // GetObjectData writes the synchronizer only when it is non-null, so this key can be
            // missing from the stream.
            if(info.Exists(nameof(_parameterNameSynchronizer)))
            {
                _parameterNameSynchronizer = info.Get<ParameterNameSynchronizer>(nameof(_parameterNameSynchronizer));
            }

            // The handler is registered only inside a DocumentSerializationContext; otherwise the
            // synchronizer stays as it was read from the stream.
            if(context.Context is DocumentSerializationContext toolSerializationContext)
            {
                toolSerializationContext.DeserializationFinished += BinaryDeserializationFinished;
            }
        }

        private void BinaryDeserializationFinished(DocumentSerializationContext toolDocumentContext)
        {
            // Runs once the document reports deserialization finished, and then reads Children.
            // For a context version of 75 or lower, or a null context, it builds a new
            // synchronizer from every child implementing IParameterNameSynchronizer, replacing
            // whatever was read.
            if(toolDocumentContext is null || toolDocumentContext.Version <= 75)
            {
                _parameterNameSynchronizer = new ParameterNameSynchronizer(Children.OfType<IParameterNameSynchronizer>().ToList());
            }
        }

        /// <inheritdoc />
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue(nameof(_rows), _rows);
            info.AddValue(nameof(_columns), _columns);
            info.AddValue(nameof(_layoutProperties), _layoutProperties);

            if(_parameterNameSynchronizer != null)
            {
                info.AddValue(nameof(_parameterNameSynchronizer), _parameterNameSynchronizer);
            }
        }

        /// <summary>
        /// Returns the live list, so changes made by callers alter this layout directly.
        /// </summary>
        public List<GridRowDescriptor> Rows => _rows;

        public List<GridColumnDescriptor> Columns => _columns;

        /// <inheritdoc />
        public SerializablePoint Location { get; set; }

        /// <inheritdoc />
        public SerializableSize Size { get; set; }

        /// <inheritdoc />
        public string DefaultPropertyName => string.Empty;

        /// <summary>
        /// List.Insert accepts indices from 0 to Count. Passing Count appends a row at the end, and
        /// any other index outside that range throws ArgumentOutOfRangeException.
        /// </summary>
        public void InsertRow(int rowIndex)
        {
            _rows.Insert(rowIndex, new GridRowDescriptor());
        }

        public void InsertColumn(int columnIndex)
        {
            _columns.Insert(columnIndex, new GridColumnDescriptor());
        }

        public void AddChild(ILayoutPropertyProvider componentDescriptor, int row, int column)
        {
            // Only indices at or beyond the count are moved to the last row or column; with 2
            // rows, row 5 becomes 1. The child's previous LayoutProperties are replaced before the
            // base AddChild attaches it.
            var actualRow = row;
            var actualColumn = column;
            if(row >= _rows.Count)
            {
                actualRow = _rows.Count - 1;
            }
            if(column >= _columns.Count)
            {
                actualColumn = _columns.Count - 1;
            }
            componentDescriptor.LayoutProperties = new GridLayoutProperties(actualRow, actualColumn);

            AddChild(componentDescriptor);
        }

        /// <inheritdoc />
        public override void RemoveChild(IToolGraphNode child)
        {
            // A removed synchronizing child leaves the group, and an empty group clears the field.
            // After that, ParameterNameSynchronizers returns a new empty list and GetObjectData
            // omits the key; the base removal always runs.
            if(_parameterNameSynchronizer != null)
            {
                if(child is IParameterNameSynchronizer nameSynchronizer)
                {
                    _parameterNameSynchronizer.RemoveParameterNameSynchronizer(nameSynchronizer);
                    if(!_parameterNameSynchronizer.ContainsSynchronizers)
                    {
                        _parameterNameSynchronizer = null;
                    }
                }
            }

            base.RemoveChild(child);
        }

        /// <summary>
        /// Returns null when the provider's LayoutProperties is not a GridLayoutProperties, because
        /// of the as cast.
        /// </summary>
        public static GridLayoutProperties GetLayoutProperties(ILayoutPropertyProvider controlDescriptor)
        {
            return controlDescriptor.LayoutProperties as GridLayoutProperties;
        }

        /// <inheritdoc />
        public void AddParameterNameSynchronization(IList<IParameterNameSynchronizer> parameterNameSynchronizers)
        {
            // If any given synchronizer is not currently a child, the whole call returns without
            // changing anything.
            foreach(var synchronizer in parameterNameSynchronizers)
            {
                if(!Children.OfType<IParameterNameSynchronizer>().Contains(synchronizer))
                {
                    return;
                }
            }

            // The first successful call creates the group from the given list, and later calls add
            // to that group.
            if(_parameterNameSynchronizer is null)
            {
                _parameterNameSynchronizer = new ParameterNameSynchronizer(parameterNameSynchronizers);
                return;
            }

            _parameterNameSynchronizer.AddParameterNameSynchronizers(parameterNameSynchronizers);
        }

        /// <inheritdoc />
        public IList<IParameterNameSynchronizer> ParameterNameSynchronizers =>
            _parameterNameSynchronizer is null ? new List<IParameterNameSynchronizer>() : _parameterNameSynchronizer.ParameterNameSynchronizers;
    }

    /// <summary>
    /// Cell placement of one child: zero-based Row and Column as set by AddChild, plus RowSpan and
    /// ColumnSpan, which default to 1, meaning a single cell.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class GridLayoutProperties : ISerializable
    {
        [JsonProperty(PropertyName = "RowSpan")]
        public int RowSpan { get; set; } = 1;

        [JsonProperty(PropertyName = "ColumnSpan")]
        public int ColumnSpan { get; set; } = 1;

        internal GridLayoutProperties(int row, int column)
        {
            Row = row;
            Column = column;
        }
        /// <inheritdoc />
        [JsonConstructor]
        public GridLayoutProperties() { }

        /// <inheritdoc />
        public GridLayoutProperties(SerializationInfo info, StreamingContext context)
        {
            // Reads the four values under the names GetObjectData writes them with.
            Row = info.Get<int>(nameof(Row));
            Column = info.Get<int>(nameof(Column));
            RowSpan = info.Get<int>(nameof(RowSpan));
            ColumnSpan = info.Get<int>(nameof(ColumnSpan));
        }

        /// <inheritdoc />
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(Row), Row);
            info.AddValue(nameof(Column), Column);
            info.AddValue(nameof(RowSpan), RowSpan);
            info.AddValue(nameof(ColumnSpan), ColumnSpan);
        }

        [JsonProperty(PropertyName = "Row")]
        public int Row { get; set; }

        [JsonProperty(PropertyName = "Column")]
        public int Column { get; set; }
    }
}
