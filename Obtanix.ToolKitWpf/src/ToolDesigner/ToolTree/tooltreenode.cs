/*
 * ToolTreeNode is the base class for nodes in a tool tree view. Each node reads its display name
 * from a provider, keeps a fixed parent and holds an observable list of child nodes. When a child
 * is added, the node subscribes to that child's LocalOrDescendantPropertyChanged, so any property
 * change is passed up through every ancestor with the original sender. When a child is removed, it
 * is deselected, unsubscribed and disposed. The IsSelected and IsExpanded setters raise change
 * notifications, and expanding a node also opens its ancestors. The command properties give
 * defaults that subclasses override.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using Obtanix.ToolKit;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	public abstract class ToolTreeNode : INotifyPropertyChanged, IDisposable, ITreeNode
	{
		public ToolTreeNode(Func<string> displayNameProvider, string imageResourceKey, ToolTreeNode parent = null)
		{
			_displayNameProvider = displayNameProvider;
			ImageResourceKey = imageResourceKey;

			_parent = parent;

			_childNodes = new ObservableCollection<ToolTreeNode>();
			// Subscribing here means every child added later is wired up for forwarding and for
			// cleanup on removal.
			_childNodes.CollectionChanged += ChildTreeNodesChanged;
		}

		/// <summary>
		/// The node detaches from its own collection first, so later changes to it neither
		/// subscribe nor dispose nodes. The children stay in the collection after disposal.
		/// </summary>
		public virtual void Dispose()
		{
			_childNodes.CollectionChanged -= ChildTreeNodesChanged;

			foreach (ToolTreeNode childNode in _childNodes)
			{
				childNode.LocalOrDescendantPropertyChanged -= DescendantPropertyChanged;
				childNode.Dispose();
			}
		}

		public event Action<ToolTreeNode> SelectionChanged;
		public event PropertyChangedEventHandler PropertyChanged;
		public event PropertyChangedEventHandler LocalOrDescendantPropertyChanged;

		/// <summary>
		/// The provider is called on each read, so LocalizationOrCultureChanged only has to raise
		/// the notification.
		/// </summary>
		public virtual string Name => _displayNameProvider();

		public int ChildCount => ChildNodes.Count;

		public virtual string ImageResourceKey { get; }

		public virtual string ToolTip => null;

		public bool MatchesCriteria => true;

		public virtual string CreateNewCommandToolTip => "Add new sub item";

		public virtual string CreateNewCommandImageResourceKey => "AddPageTreeXAML";

		public virtual bool IsCreateNewSupported => true;

		public virtual void CreateNewSubItem()
		{
			// subclass responsibility
		}

		public virtual bool IsSharingSupported => false;

		public virtual void Share()
		{
			
		}

		/// <summary>
		/// The answer is taken from the nearest ancestor that overrides this property.
		/// </summary>
		public virtual bool IsDeleteSupported => Parent.IsDeleteSupported;

		public virtual void Delete(ToolTreeNode node)
		{
			// Default case
		}

		public virtual bool IsCreateSharedCopySupported => false;

		public virtual void CreateSharedCopy()
		{
		}

		public virtual bool IsImportViewsSupported => false;

		public virtual void ImportViews()
		{
		}

		public virtual bool IsMoveUpSupported => true;

		public virtual void MoveUp(ToolTreeNode node)
		{
		}

		public virtual bool IsMoveDownSupported => true;

		public virtual void MoveDown(ToolTreeNode node)
		{
		}

        public virtual string CreateInsertBeforeCommandToolTip => "Insert new item before";

        public virtual string CreateInsertBeforeCommandImageResourceKey => string.Empty;

		public virtual bool IsInsertBeforeSupported => false;

		public virtual void InsertBefore(ToolTreeNode node)
		{
			// Default case
		}

		public virtual string CreateInsertAfterCommandToolTip => "Insert new item after";

		public virtual string CreateInsertAfterCommandImageResourceKey => string.Empty;

		public virtual bool IsInsertAfterSupported => false;

		public virtual void InsertAfter(ToolTreeNode node)
		{
			// Default case
		}

		public virtual bool IsCopySupported => false;

		public virtual void Paste(Obtanix.ToolKit.ToolGraph.IToolGraphNode node)
		{
			// Default case
		}

		public virtual bool CanPaste(Obtanix.ToolKit.ToolGraph.IToolGraphNode node)
		{
			return false;
		}

		public virtual bool IsCreateNewFolderSupported => false;

		public virtual void CreateNewSubFolder()
		{
			// subclass responsibility
		}

		public virtual bool IsShared => false;

		public virtual string SharingImageResourceKey { get; }
		public virtual string SharingToolTip { get; }

		public ToolTreeNode Parent => _parent;

		public ObservableCollection<ToolTreeNode> ChildNodes => _childNodes;

		/// <summary>
		/// Operations pass up the parent chain until some override handles them. A root node that
		/// does not override this drops them.
		/// </summary>
		public virtual void AddChangeOperation(Obtanix.ToolKit.Tool.UndoRedo.IChangeOperation changeOperation)
		{
			Parent?.AddChangeOperation(changeOperation);
		}

		/// <summary>
		/// Each read builds a new list that holds only selected direct children, not deeper
		/// descendants.
		/// </summary>
		public List<ToolTreeNode> SelectedChildren
		{
			get
			{
				List<ToolTreeNode> selectedChildren = new List<ToolTreeNode>();

				foreach(ToolTreeNode child in ChildNodes)
				{
					if(child.IsSelected)
					{
						selectedChildren.Add(child);
					}
				}

				return selectedChildren;
			}
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				// Assigning the current value raises nothing. Otherwise the OnSelectionChanged
				// hook runs first, then SelectionChanged, then the property notifications.
				if(_isSelected != value)
				{
					_isSelected = value;
					OnSelectionChanged();
					SelectionChanged?.Invoke(this);
					SignalPropertyChanged(nameof(IsSelected));
				}
			}
		}

		public virtual  bool IsExpanded
		{
			get
			{
				return _isExpanded;
			}
			set
			{
				if(_isExpanded != value)
				{
					_isExpanded = value;

					// Setting Parent.IsExpanded re-enters this setter on the parent, so ancestors
					// open one by one. This stops at the first ancestor that is already expanded.
					// Collapsing never affects the parent.
					if(Parent != null && _isExpanded)
					{
						Parent.IsExpanded = true;
					}

					SignalPropertyChanged(nameof(IsExpanded));
					// Bindings re-read ImageResourceKey here because overrides may base the icon
					// on the expansion state.
					SignalPropertyChanged(nameof(ImageResourceKey));
				}
			}
		}

		/// <summary>
		/// Works from the top down. Collapsing a node never reopens or closes its ancestors.
		/// </summary>
		public void CollapseAll()
		{
			IsExpanded = false;

			foreach(ToolTreeNode childNode in _childNodes)
			{
				childNode.CollapseAll();
			}
		}

		/// <summary>
		/// The upward expansion in the setter does nothing here, since each ancestor was expanded
		/// before its children.
		/// </summary>
		public void ExpandAll()
		{
			IsExpanded = true;

			foreach(ToolTreeNode childNode in _childNodes)
			{
				childNode.ExpandAll();
			}
		}

		public void InitializeAsSelected()
		{
			// Every ancestor is opened before selecting, so the selected node is visible in the
			// tree.
			ToolTreeNode parent = Parent;

			while(parent != null)
			{
				parent.IsExpanded = true;
				parent = parent.Parent;
			}

			IsSelected = true;
		}

		public void LocalizationOrCultureChanged()
		{
			SignalPropertyChanged(nameof(Name));

			foreach(ToolTreeNode childNode in _childNodes)
			{
				childNode.LocalizationOrCultureChanged();
			}
		}

		protected void SignalPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			// Parents forward this event with this node as sender, so a listener at the root can
			// tell which node changed.
			LocalOrDescendantPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected abstract void OnSelectionChanged();

		protected virtual void DescendantPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Keeps the original sender so the source is not lost as the event climbs the tree.
			LocalOrDescendantPropertyChanged?.Invoke(sender, e);
		}

		public virtual void UserSelectionInDesignerChanged()
		{
			foreach (var child in ChildNodes)
			{
				child.UserSelectionInDesignerChanged();
			}
		}

		private void ChildTreeNodesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only Add and Remove are handled, and other actions change no subscriptions.
			if(e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach(object node in e.NewItems)
				{
					((ToolTreeNode) node).LocalOrDescendantPropertyChanged += DescendantPropertyChanged;
				}
			}
			else if(e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach(ToolTreeNode node in e.OldItems)
				{
					// Deselecting before unsubscribing lets the IsSelected notification still
					// reach the ancestors.
					node.IsSelected = false;
					node.LocalOrDescendantPropertyChanged -= DescendantPropertyChanged;
					node.Dispose();
				}
			}
		}
		
		readonly Func<string> _displayNameProvider;

		readonly ToolTreeNode _parent;
		/// <summary>
		/// ChildNodes exposes this collection directly, so callers change it in place and
		/// ChildTreeNodesChanged reacts.
		/// </summary>
		ObservableCollection<ToolTreeNode> _childNodes;

		bool _isSelected;
		bool _isExpanded;
	}
}
