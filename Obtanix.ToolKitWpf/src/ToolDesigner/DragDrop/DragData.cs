/*
 * Carries the payload of a designer drag: the dragged control descriptors, their parameter
 * descriptors, the primary selection, and copies positioned relative to the group's top-left
 * corner. The base constructor finds the smallest X and Y among the descriptors and makes one copy
 * per descriptor shifted by that corner. It also stores the mouse start point in the same relative
 * frame. The longer constructors chain to it, then replace its DropFinisher with one that knows
 * the source node and designer, and store the drop callback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.ToolDesigner.Designers;

namespace Obtanix.ToolKitWpf.ToolDesigner.DragDrop
{
    public class DragData
    {
        public const string DragDataFormat = "DragDataFormat";

        private readonly IDictionary<IControlDescriptor, Point> _descriptorAnchorOffsets;
        private readonly IEnumerable<IControlDescriptor> _controlDescriptors;
        /// <summary>
        /// Maps each original descriptor, by key, to its relative copy, and is read through
        /// GetDescriptorCopy.
        /// </summary>
        private readonly IDictionary<IControlDescriptor, IControlDescriptor> _controlDescriptorCopies;

        public DragData(IEnumerable<IControlDescriptor> controlDescriptors, 
                        IDictionary<ToolParameterName, IParameterDescriptor> parameterDescriptors, 
                        Point dragStartPoint, 
                        bool isMultipleItemsDragged,
                        IControlDescriptor primarySelection,
                        IDescriptorProvider descriptorProvider = null)
        {
            _descriptorAnchorOffsets = new Dictionary<IControlDescriptor, Point>();
            _controlDescriptors = controlDescriptors;

            DescriptorProvider = descriptorProvider;
            // A null dictionary is replaced by an empty one, so ParameterDescriptors is never
            // null.
            ParameterDescriptors = parameterDescriptors ?? new Dictionary<ToolParameterName, IParameterDescriptor>();
            IsMultipleDragged = isMultipleItemsDragged;

            // With no descriptors both minimums stay at double.MaxValue, so no copies are made and
            // MouseRelativeOffset becomes the start point minus that huge value.
            double minTop = double.MaxValue;
            double minLeft = double.MaxValue;
            foreach (IControlDescriptor descriptor in controlDescriptors)
            {
                minTop = System.Math.Min(minTop, descriptor.Location.Y);
                minLeft = System.Math.Min(minLeft, descriptor.Location.X);
            }

            _controlDescriptorCopies = new Dictionary<IControlDescriptor, IControlDescriptor>();
            foreach (IControlDescriptor descriptor in _controlDescriptors)
            {
                IControlDescriptor copy = descriptor.DeepCopy<IControlDescriptor>();
                // Example: descriptors at (40, 30) and (100, 10) give minLeft 40 and minTop 10, so
                // the copies sit at (0, 20) and (60, 0).
                copy.Location = new SerializablePoint(descriptor.Location.X - minLeft, descriptor.Location.Y - minTop);
                // Add throws if the same descriptor appears twice in the input.
                _controlDescriptorCopies.Add(descriptor, copy);
            }

            PrimarySelection = primarySelection;

            // Continuing the example, a drag start of (50, 25) gives an offset of (10, 15) from
            // the group's corner.
            MouseRelativeOffset = new Point(dragStartPoint.X - minLeft, dragStartPoint.Y - minTop);
            // Built without a source node or designer; the chaining constructors replace this
            // finisher.
            this.DropFinisher = new DropFinisher(null, null, this.ControlDescriptors);
        }

        public DragData(IEnumerable<IControlDescriptor> controlDescriptors, 
                        IDictionary<ToolParameterName, IParameterDescriptor> parameterDescriptors, 
                        IToolGraphNode dragSource,
                        IContainerDesigner dragSourceDesigner,
                        Point dragStartPoint,
                        System.Action<IToolGraphNode> signalDropped, 
                        bool isMultipleItemsDragged,
                        IControlDescriptor primarySelection, IDescriptorProvider descriptorProvider = null)
            : this(controlDescriptors, parameterDescriptors, dragStartPoint, isMultipleItemsDragged, primarySelection, descriptorProvider)
        {
            this.DragSource = dragSource;
            this.IsMultipleDragged = isMultipleItemsDragged;
            this.SignalDropped = signalDropped;
            this.DropFinisher = new DropFinisher(this.DragSource, dragSourceDesigner, this.ControlDescriptors);
        }

        /// <summary>
        /// Passes a start point of (0, 0), so MouseRelativeOffset is the negated group corner, and
        /// leaves DescriptorProvider null. The parameterGroupRows go only to the DropFinisher.
        /// </summary>
        public DragData(IEnumerable<IControlDescriptor> controlDescriptors,
                        IDictionary<ToolParameterName, IParameterDescriptor> parameterDescriptors,
                        IControlDescriptor[] parameterGroupRows,
                        IToolGraphNode dragSource,
                        IContainerDesigner dragSourceDesigner,
                        System.Action<IToolGraphNode> signalDropped,
                        bool isMultipleItemsDragged,
                        IControlDescriptor primarySelection)
            : this(controlDescriptors, parameterDescriptors, new Point(0.0, 0.0), isMultipleItemsDragged, primarySelection)
        {
            DragSource = dragSource;
            IsMultipleDragged = isMultipleItemsDragged;
            SignalDropped = signalDropped;
            DropFinisher = new DropFinisher(DragSource, dragSourceDesigner, ControlDescriptors, parameterGroupRows);
        }

        public bool IsMultipleDragged { get; }
        public IControlDescriptor PrimarySelection { get; }

        public Point MouseRelativeOffset { get; }
        public DropFinisher DropFinisher { get; }

        public IControlDescriptor[] ControlDescriptors
        {
            // Enumerates the stored sequence again on each read and returns a new array.
            get { return _controlDescriptors.ToArray(); }
        }

        public IDictionary<ToolParameterName, IParameterDescriptor> ParameterDescriptors { get; }

        public IControlDescriptor GetDescriptorCopy(IControlDescriptor descriptor)
        {
            // Only descriptors passed to the constructor are keys, so any other descriptor throws
            // KeyNotFoundException.
            return _controlDescriptorCopies[descriptor];
        }

        public IToolGraphNode DragSource { get; }

        public IDescriptorProvider DescriptorProvider { get; }

        public System.Action<IToolGraphNode> SignalDropped { get; }
    }
}
