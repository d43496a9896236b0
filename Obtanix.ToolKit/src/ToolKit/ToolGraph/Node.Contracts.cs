using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.ToolGraph
{
    /// <summary>
    /// What every node offers to the tool-specification walk (Specify), to search (ISearchable) and
    /// to the descriptors that keep a help child for their parameter.
    /// </summary>
    public abstract partial class Node : ISearchable
    {
        [NonSerialized]
        private SearchableProperty _highlightedProperty;

        [NonSerialized]
        private PendingHelpInformation _pendingHelpInformation;

        [NonSerialized]
        private bool _pendingPlainHelpInformation;

        /// <summary>
        /// Hands this node to the renderer; a node kind without a matching Render method reports
        /// itself as unsupported, so the walk goes on past it.
        /// </summary>
        public virtual void Specify(IGraphRenderer formatter)
        {
            formatter.RenderUnsupportedControl(this);
        }

        #region ISearchable

        /// <summary>
        /// A node has no searchable property of its own; the descriptors list theirs.
        /// </summary>
        public virtual IEnumerable<SearchableProperty> GetSearchableProperties(Stack<IToolGraphNode> parents)
        {
            return Enumerable.Empty<SearchableProperty>();
        }

        /// <summary>
        /// The property that search currently shows as found on this node; transient, never saved.
        /// </summary>
        public virtual SearchableProperty HighlightedProperty
        {
            get { return _highlightedProperty; }
            set
            {
                _highlightedProperty = value;
                SignalPropertyChanged(nameof(HighlightedProperty));
            }
        }

        #endregion

        #region Help information

        /// <summary>
        /// Makes sure the node has one help child for its parameter. A help child that is already
        /// there (loaded with the document) is kept; with restoreLinks it is pointed at the
        /// node's own parameter name, so a later rename of the parameter reaches it too. While a
        /// binary load is still collecting the children the work waits until they are in.
        /// </summary>
        protected void AddSidHelpInformationDescriptor(ToolParameterName toolParameterName, bool useSidDescription = false, bool restoreLinks = true)
        {
            var pending = new PendingHelpInformation(toolParameterName, useSidDescription, restoreLinks);
            if (_serializedChildren != null)
            {
                _pendingHelpInformation = pending;
                return;
            }
            AddSidHelpInformationDescriptor(pending);
        }

        private void AddSidHelpInformationDescriptor(PendingHelpInformation pending)
        {
            var existing = _children.OfType<SidHelpInformationDescriptor>().FirstOrDefault();
            if (existing != null)
            {
                if (pending.RestoreLinks && pending.ToolParameterName != null)
                {
                    existing.ToolParameterName = pending.ToolParameterName;
                }
                return;
            }
            var helpInformation = new SidHelpInformationDescriptor(pending.ToolParameterName);
            if (pending.UseSidDescription)
            {
                helpInformation.UseSidDescription = true;
            }
            AddChild(helpInformation);
        }

        /// <summary>
        /// Makes sure the node has a help child (of any kind); like AddSidHelpInformationDescriptor
        /// it waits while a binary load is still collecting the children.
        /// </summary>
        protected void AddHelpInformationDescriptor()
        {
            if (_serializedChildren != null)
            {
                _pendingPlainHelpInformation = true;
                return;
            }
            if (!_children.OfType<HelpInformationDescriptor>().Any())
            {
                AddChild(new HelpInformationDescriptor());
            }
        }

        private void CompletePendingHelpInformation()
        {
            var pending = _pendingHelpInformation;
            _pendingHelpInformation = null;
            if (pending != null)
            {
                AddSidHelpInformationDescriptor(pending);
            }
            if (_pendingPlainHelpInformation)
            {
                _pendingPlainHelpInformation = false;
                AddHelpInformationDescriptor();
            }
        }

        /// <summary>
        /// The given nodes that are children of type T, in the order they have among the children.
        /// </summary>
        protected List<IToolGraphNode> GetSortedChildrenOfType<T>(IToolGraphNode[] children)
        {
            return children.Where(child => child is T && _children.Contains(child))
                           .OrderBy(child => _children.IndexOf(child))
                           .ToList();
        }

        private sealed class PendingHelpInformation
        {
            public PendingHelpInformation(ToolParameterName toolParameterName, bool useSidDescription, bool restoreLinks)
            {
                ToolParameterName = toolParameterName;
                UseSidDescription = useSidDescription;
                RestoreLinks = restoreLinks;
            }

            public ToolParameterName ToolParameterName { get; }

            public bool UseSidDescription { get; }

            public bool RestoreLinks { get; }
        }

        #endregion
    }
}
