/*
 * Describes a titled group box in the tool graph that holds parameter view descriptors as child
 * nodes. It stores a title, bounds and a right-separator flag. Changes to them are recorded as
 * undo operations and signalled. It supports Json.NET opt-in serialization and binary
 * serialization, where the binary constructor reads older document versions and finishes
 * conversion in DeserializationFinished callbacks once all children exist. It also takes part in
 * export, search, localization and rendering, in each case through its title and its children.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// With OptIn, Json.NET writes only the three [JsonProperty] fields, under the names
    /// ShowRightSeparator, Title and Bounds. _allowAutoSize is not among them.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ParameterGroupDescriptor : Node, IAutoSizeControlDescriptor, IExportable, IContainerControlDescriptor, ISearchable, ILocalizable, IImageResourceKeyProvider
    {
        /// <summary>
        /// The default bounds are 300 by 50 at the origin.
        /// </summary>
        public static SerializableBounds DefaultBounds = new SerializableBounds(0, 0, 300, 50); 
        public const string DefaultTitle = "Add Title Here";

        [JsonProperty("ShowRightSeparator")]
        private bool _showRightSeparator;
        [JsonProperty("Title")]
        private LocalizedString _title;
        [JsonProperty("Bounds")] 
        private SerializableBounds _bounds = new SerializableBounds(DefaultBounds.Location, DefaultBounds.Size);

        #region Constructors

        /// <summary>
        /// Used by ShallowCopy with isDeepCopy false. In that case the copy gets the same child
        /// node instances. The title is always copied into a new LocalizedString.
        /// </summary>
        private ParameterGroupDescriptor(ParameterGroupDescriptor descriptor, bool isDeepCopy)
        {
            _bounds = descriptor._bounds;
            _title = new LocalizedString(descriptor._title);
            _showRightSeparator = descriptor._showRightSeparator;

            foreach (IControlDescriptor child in descriptor.Children)
            {
                AddChild(isDeepCopy ? child.DeepCopy<Node>() : child as Node);
            }
        }

        /// <summary>
        /// New groups start with the placeholder title, and auto-size is allowed for the first read
        /// of AllowAutoSize.
        /// </summary>
        public ParameterGroupDescriptor()
        {
            _title = new LocalizedString(DefaultTitle);
            _allowAutoSize = true;
        }
        
        /// <summary>
        /// Json.NET builds the object through this constructor and then fills the opted-in fields
        /// from the JSON. The default bounds from the field initializer apply until Bounds is read.
        /// </summary>
        [JsonConstructor]
        public ParameterGroupDescriptor(bool allowAutoSize)
        {
            _allowAutoSize = allowAutoSize;
        }

        /// <summary>
        /// Reads the binary format, choosing keys by the document version in the serialization
        /// context. When there is no such context, the newest layout is assumed.
        /// </summary>
        protected ParameterGroupDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
                this._bounds = new SerializableBounds(DefaultBounds.Location, DefaultBounds.Size);
            ToolKitDocumentSerializationContext docSerializationContext = context.Context as ToolKitDocumentSerializationContext;
            // Titles are stored as a LocalizedString after version 30 and as a plain string
            // before, which is wrapped here.
            if (docSerializationContext == null || docSerializationContext.Version > 30)
            {
                this._title = info.Get<LocalizedString>(nameof(_title));
            }
            else
            {
                this._title = new LocalizedString(info.GetString(nameof(_title)));
            }

            this._showRightSeparator = info.GetBoolean("_showRightSeparator");

            // From version 68 the bounds are one "Bounds" value. Older documents store a Size,
            // read through the legacy UI deserializer, and a separate "Location".
            if (docSerializationContext == null || docSerializationContext.Version >= 68)
            {
                _bounds = info.Get<SerializableBounds>("Bounds");
            }
            else
            {
                SerializableSize windowsSize = docSerializationContext.LegacyUIDeserializer.DeserializeWindowsSize(info, nameof(Size));
                SerializablePoint location = info.Get<SerializablePoint>("Location");
                _bounds = new SerializableBounds(location, windowsSize);
            }

            if (docSerializationContext != null)
            {
                // Before version 29, rows were stored as "RowCount" plus keys "Row0", "Row1" and
                // so on. For example, a count of 2 reads Row0 and Row1. They are added as children
                // only when deserialization finishes, because objects inside a binary graph may
                // not be fully built while this constructor runs.
                if (docSerializationContext.Version < 29)
                {
                    int numRows = info.Get<int>("RowCount");
                    var legacyRows = new List<IControlDescriptor>();
                    for (int rowIndex = 0; rowIndex < numRows; rowIndex++)
                    {
                        IControlDescriptor row = (IControlDescriptor) info.GetValue("Row" + rowIndex, typeof(IControlDescriptor));
                        legacyRows.Add(row);
                    }

                    docSerializationContext.DeserializationFinished += ctx =>
                    {
                        foreach (Node childNode in legacyRows)
                        {
                            AddChild(childNode);
                        }
                    };
                }

                // Subscribed after the legacy-row handler, so with normal multicast ordering the
                // old rows are already children when the conversion runs.
                docSerializationContext.DeserializationFinished += BinaryDeserializationFinished;
            }
        }        
        #endregion
        
        #region Binary Serialization Support

        /// <summary>
        /// Brings children loaded from older versions into the current layout, where child order,
        /// not coordinates, gives vertical position.
        /// </summary>
        private void BinaryDeserializationFinished(DocumentSerializationContext context)
        {
            if (context.Version < 59)
            {
                // Each ParameterRowSerializationConverter child is replaced in place by the node
                // it creates, which keeps its index.
                for (int i = 0; i < Children.Count; i++)
                {
                    IToolGraphNode child = Children[i];
                    if (child is ParameterRowSerializationConverter)
                    {
                        Node row = ((ParameterRowSerializationConverter) child).CreateNewNode();
                        RemoveChildAt(i);
                        InsertChild(row, i);
                    }
                }

                List<IToolGraphNode> sortedChildren = new List<IToolGraphNode>(Children);
                // Every child must be an IControlDescriptor here or the cast throws. List.Sort is
                // not stable, so children with equal Y may swap.
                sortedChildren.Sort((a, b) => ((IControlDescriptor) a).Location.Y.CompareTo(((IControlDescriptor) b).Location.Y));
                
                Children.Clear();
                foreach (IToolGraphNode child in sortedChildren)
                {
                    Children.Add(child);
                    IControlDescriptor controlChild = child as IControlDescriptor;
                    if (controlChild != null)
                    {
                        // The Y order is now held in the list order, so stored coordinates are
                        // cleared to (0,0).
                        controlChild.Location = new SerializablePoint(0, 0);
                    }
                }
            }

            // Documents from versions 59 to 62 already have the right order and only need their
            // child locations cleared.
            if (context.Version >= 59 && context.Version < 63)
            {
                foreach (IToolGraphNode child in Children)
                {
                    IControlDescriptor controlChild = child as IControlDescriptor;
                    if (controlChild != null)
                    {
                        controlChild.Location = new SerializablePoint(0, 0);
                    }
                }
            }
        }
        
        /// <summary>
        /// Writes the same keys that the binary constructor reads for the newest versions:
        /// "_showRightSeparator", "_title" and "Bounds".
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_showRightSeparator", this._showRightSeparator);
            info.AddValue(nameof(_title), this._title);
            info.AddValue("Bounds", _bounds);
        }
        #endregion

        #region IAutoSizeControlDescriptor Implementation
        public string DefaultPropertyName
        {
            get { return nameof(Title); }
        }

        private bool _allowAutoSize;

        /// <summary>
        /// Returns the stored flag and then clears it, so only the first read can be true. After
        /// that, every read returns false.
        /// </summary>
        public bool AllowAutoSize
        {
            get
            {
                bool returnValue = _allowAutoSize;
                _allowAutoSize = false;
                return returnValue;
            }
        }

        #endregion

        #region Persistent Properties

        public LocalizedString Title
        {
            get { return this._title; }
            // There is no equality check, so assigning the same title still records an undo
            // operation and raises a change.
            set
            {
                EditOperation<LocalizedString> op = new EditOperation<LocalizedString>(this, nameof(Title), this._title, value);
                this._title = value;

                SignalPropertyChanged(op);
            }
        }

        public SerializablePoint Location
        {
            get { return _bounds.Location; }
            // Assigning an equal location returns early, so it creates no undo entry and no
            // notification. The operation is built before the field changes, so it records the
            // bounds from before the edit.
            set
            {
                if (_bounds.Location.Equals(value))
                {
                    return;
                }

                EditBoundsOperation op = new EditBoundsOperation(this, nameof(Location), this._bounds, new SerializableBounds(value, this.Size));

                this._bounds.Location = value;
                SignalPropertyChanged(op);
            }
        }

        public SerializableSize Size
        {
            get {
                return this._bounds.Size;
            }
            set {
                if (_bounds.Size.Equals(value))
                {
                    return;
                }

                EditBoundsOperation op = new EditBoundsOperation(this, nameof(Size), this._bounds, new SerializableBounds(this.Location, value));

                this._bounds.Size = value;
                SignalPropertyChanged(op);
            }
        }

        public bool ShowRightSeparator
        {
            get { return this._showRightSeparator; }
            set
            {
                EditOperation<bool> op = new EditOperation<bool>(this, nameof(ShowRightSeparator), this._showRightSeparator, value);
                this._showRightSeparator = value;

                SignalPropertyChanged(op);
            }
        }
        
        #endregion
        
        #region Visible Properties
        /// <summary>
        /// Counts only the children that CanParent accepts.
        /// </summary>
        public int RowCount
        {
            get { return this.Children.Where(child => this.CanParent(child)).Count(); }
        }

        #endregion

        public IToolGraphNode ShallowCopy()
        {
            return new ParameterGroupDescriptor(this, false);
        }

        #region IExportable Implementation

        /// <summary>
        /// Exports the IExportable children in the order of ControlDescriptorLocationComparer. Each
        /// one is exported under a ParameterName nested below the group title. Every child is cast
        /// to IControlDescriptor by the foreach.
        /// </summary>
        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo)
        {
            List<IControlDescriptor> exportableControls = new List<IControlDescriptor>();

            foreach (IControlDescriptor control in Children)
            {
                if (control is IExportable)
                {
                    exportableControls.Add(control);
                }
            }

            exportableControls.Sort(new ControlDescriptorLocationComparer());

            foreach (IControlDescriptor exportable in exportableControls)
            {
                ((IExportable)exportable).Export(paramDoc, new ParameterName(hierarchicalName, this.Title.ToString()), formatter, cultureInfo);
            }
        }

        #endregion
        
        /// <summary>
        /// Accepts only numeric, enumeration and check-box views, whatever the index. CanParent
        /// also accepts string, LED and date-time views, so those can be held as children even
        /// though they are refused here.
        /// </summary>
        public override bool CanInsertChild(IToolGraphNode child, int index)
        {
            return child is NumericView.NumericViewDescriptor || child is EnumerationView.EnumerationViewDescriptor
                    || child is CheckBoxViewDescriptor;
        }

        public override bool CanParent(IToolGraphNode node)
        {
            return node is NumericView.NumericViewDescriptor || node is StringViewDescriptor || node is EnumerationView.EnumerationViewDescriptor || node is LedViewDescriptor
                       || node is CheckBoxViewDescriptor || node is DateTimeViewDescriptor;
        }

        #region Searching

        public string DisplayName => Title.ToString();
        public string ImageResourceKey => "GroupBoxTreeXAML";

        /// <summary>
        /// The title is the only searchable property, and edits made through search go through the
        /// Title setter, so they are undoable.
        /// </summary>
        public override IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            return new List<SearchableProperty>
            {
                new LocaliazedStringSearchableProperty(this, nameof(Title), () => Title, value => Title = value, ImageResourceKey, new ToolGraphNodeSearchInfo(this, parents), SearchableProperty.PropertyCategory.Identifier),
            };
        }

        private SearchableProperty _highlightedProperty;
        public override SearchableProperty HighlightedProperty
        {
            get => _highlightedProperty;
            // Always signals, even when the same value is assigned, so view models refresh the
            // highlight.
            set
            {
                _highlightedProperty = value;
                SignalPropertyChanged(nameof(HighlightedProperty));
            }
        }

        #endregion

        #region Localization
        public string ReferenceName => Title.ToString();

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(this.Title.LocalizationIndex);
        }

        /// <summary>
        /// Goes through the Title setter, so assigning an index from LocalizationProvider is
        /// recorded as an undoable edit.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            Title = new LocalizedString(this._title.DefaultText, LocalizationProvider.GetLocalizationIndex(null, this._title.DefaultText));
        }
        
        /// <summary>
        /// Keeps only the default text, which drops the localization index, again through the
        /// undoable setter.
        /// </summary>
        public void ClearLocalizationIndices()
        {
            Title = new LocalizedString(this._title.DefaultText);
        }
        #endregion

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderParameterGroup(Title, ShowRightSeparator, Location, Size, IsShared);
        }
    }
}
