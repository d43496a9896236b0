/*
 * Declares a node in a tool graph that has ordered Children and a Parents collection, so a node
 * can be typed to sit under several parents. Several mutating members such as MoveChildUp,
 * MoveChildrenDown and PasteChild have a matching Can query that callers can check first. The node
 * also records change operations, which can be grouped between the Begin and End aggregating
 * calls, and it offers graph walks driven by a Func returning bool.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Obtanix.ToolKit.Tool.UndoRedo;

namespace Obtanix.ToolKit.ToolGraph
{
	public interface IToolGraphNode : INotifyPropertyChanged, IDisposable, IServiceProvider
	{
		SortedNodeCollection Children { get; }

		Collection<IToolGraphNode> Parents { get; }

	    /// <summary>
	    /// The caller chooses T, which must itself implement IToolGraphNode.
	    /// </summary>
	    T DeepCopy<T>() where T : IToolGraphNode;

        bool IsShared { get; }

        bool IsSharedAtAnyLevel { get; }

        bool CanRemoveChildren(IToolGraphNode[] children);

        bool CanMoveChildUp(IToolGraphNode child);

        bool CanMoveChildDown(IToolGraphNode child);

        bool CanMoveChildrenUp(IToolGraphNode[] children);

        bool CanMoveChildrenDown(IToolGraphNode[] children);

        bool CanPasteChild(IToolGraphNode child);

        void DeserializationFinished();

        /// <summary>
        /// Receives whether the change was canceled and pairs with StartPreviewPropertyChanged.
        /// </summary>
        void EndPreviewPropertyChanged(bool changeCanceled);

	    void StartPreviewPropertyChanged();

        void MoveChild(IToolGraphNode child, int destinationIndex);

        void MoveChildUp(IToolGraphNode child);

        void MoveChildDown(IToolGraphNode child);

        void MoveChildrenUp(IToolGraphNode[] children);

        void MoveChildrenDown(IToolGraphNode[] children);

        void PasteChild(IToolGraphNode child);

		int IndexOf(IToolGraphNode child);

	    bool IsParentedBy(Type parentType);

        bool IsParentOf(IToolGraphNode child);

		bool IsParentAtAnyLevelOfType(Type parentType);

	    bool IsParentedAtAnyLevelBy(IToolGraphNode node);

		bool IsChildAtAnyLevelOfType(Type childType);

        void RemoveParent(IToolGraphNode parent);

	    bool CanParent(IToolGraphNode child);
	    
        void AddChild(IToolGraphNode child);

		/// <summary>
		/// Unlike AddChild, this returns a node.
		/// </summary>
		IToolGraphNode InsertChild(IToolGraphNode child, int index);

		void RemoveChild(IToolGraphNode child);

		void ReplaceChild(IToolGraphNode child, IToolGraphNode replacement);

        void AddChangeOperation(IChangeOperation changeOperation);

        void BeginAggregatingChangeOperations(string aggregateName);

        void EndAggregatingChangeOperations();

        /// <summary>
        /// The constraint limits T to reference types.
        /// </summary>
        void ForEachNodeInGraph<T>(Func<T, bool> nodeAction)
	        where T : class;

        void ForEachParentInGraph<T>(Func<T, bool> nodeAction)
	        where T : class;

		event Action<IToolGraphNode> ChildAdded;

		event Action<IToolGraphNode> ChildRemoved;

        event Action<bool> SharingChanged;

        event Action ChildrenOrderChanged;
	}
}
