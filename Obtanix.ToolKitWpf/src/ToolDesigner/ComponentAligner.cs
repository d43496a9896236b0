/*
 * Provides the designer's align and distribute commands for a multi-control selection. Eight
 * static routed commands are wired to handlers through lazily built relay bindings, which
 * AddCommandBindings registers through the base adapter. Every handler reads the selection
 * service. Align handlers take the primary selection as the reference edge or center and move each
 * selected control descriptor onto it. Distribute handlers sort the selection by position and
 * re-space it evenly. Each handler brackets its Location changes between Begin and
 * EndAggregatingChangeOperations on the primary selection's parent designer, so the moves form one
 * labelled change.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Commands;
using Obtanix.ToolKitWpf.ToolDesigner.Designers;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    internal class ComponentAligner : BaseCommandsAdapter
    {
        /// <summary>
        /// Supplies the selection count that enables every command, the primary selection used as
        /// the reference, and the descriptors that get moved.
        /// </summary>
        private readonly SelectionService _selectionService;

        /// <summary>
        /// Backing fields for the lazily created bindings. Each stays null until its matching
        /// property below is first read, and Dispose sets it back to null.
        /// </summary>
        private RelayCommandBinding _alignTopCommandBinding;
        private RelayCommandBinding _alignBottomCommandBinding;
        private RelayCommandBinding _alignVertCentersCommandBinding;
        private RelayCommandBinding _alignHorzCentersCommandBinding;
        private RelayCommandBinding _alignLeftCommandBinding;
        private RelayCommandBinding _alignRightCommandBinding;
        private RelayCommandBinding _distributeVertCommandBinding;
        private RelayCommandBinding _distributeHorzCommandBinding;

        /// <summary>
        /// These commands are shared by all instances; each instance's bindings attach its own
        /// handlers to the same command objects, with CanExecuteAlign as the common enable test.
        /// </summary>
        public static RoutedCommand AlignTop = new RoutedCommand();
        public static RoutedCommand AlignBottom = new RoutedCommand();
        public static RoutedCommand AlignVerticalCenters = new RoutedCommand();
        public static RoutedCommand AlignHorizontalCenters = new RoutedCommand();
        public static RoutedCommand AlignLeft = new RoutedCommand();
        public static RoutedCommand AlignRight = new RoutedCommand();

        public static RoutedCommand DistributeVertically = new RoutedCommand();
        public static RoutedCommand DistributeHorizontally = new RoutedCommand();

        internal ComponentAligner(Window window, SelectionService selectionService)
            : base(window)
        {
            this._selectionService = selectionService;
        }

        /// <summary>
        /// Base cleanup runs first. The bindings are disposed through their properties, so a
        /// binding that was never read is created here and disposed at once. Nulling the fields
        /// afterwards means a later property read would build a fresh binding.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            AlignTopCommandBinding.Dispose();
            AlignBottomCommandBinding.Dispose();
            AlignVertCentersCommandBinding.Dispose();
            AlignHorzCentersCommandBinding.Dispose();
            AlignLeftCommandBinding.Dispose();
            AlignRightCommandBinding.Dispose();
            DistributeVertCommandBinding.Dispose();
            DistributeHorzCommandBinding.Dispose();

            _alignTopCommandBinding = null;
            _alignBottomCommandBinding = null;
            _alignVertCentersCommandBinding = null;
            _alignHorzCentersCommandBinding = null;
            _alignLeftCommandBinding = null;
            _alignRightCommandBinding = null;
            _distributeVertCommandBinding = null;
            _distributeHorzCommandBinding = null;
        }

        #region Command implementations

        /// <summary>
        /// The binding is built on first read, so it exists whenever AddCommandBindings or Dispose
        /// asks for it. The other seven properties follow the same pattern with their own command
        /// and handler.
        /// </summary>
        private RelayCommandBinding AlignTopCommandBinding
        {
            get
            {
                if (null == this._alignTopCommandBinding)
                {
                    this._alignTopCommandBinding = new RelayCommandBinding(AlignTop, this.ExecuteAlignTop, this.CanExecuteAlign);
                }

                return this._alignTopCommandBinding;
            }
        }

        private RelayCommandBinding AlignBottomCommandBinding
        {
            get
            {
                if (null == this._alignBottomCommandBinding)
                {
                    this._alignBottomCommandBinding = new RelayCommandBinding(AlignBottom, this.ExecuteAlignBottom, this.CanExecuteAlign);
                }

                return this._alignBottomCommandBinding;
            }
        }

        private RelayCommandBinding AlignVertCentersCommandBinding
        {
            get
            {
                if (null == this._alignVertCentersCommandBinding)
                {
                    this._alignVertCentersCommandBinding = new RelayCommandBinding(AlignVerticalCenters, this.ExecuteAlignVertCenters, this.CanExecuteAlign);
                }

                return this._alignVertCentersCommandBinding;
            }
        }

        private RelayCommandBinding AlignHorzCentersCommandBinding
        {
            get
            {
                if (null == this._alignHorzCentersCommandBinding)
                {
                    this._alignHorzCentersCommandBinding = new RelayCommandBinding(
                        AlignHorizontalCenters,
                        this.ExecuteAlignHorzCenters,
                        this.CanExecuteAlign);
                }

                return this._alignHorzCentersCommandBinding;
            }
        }

        private RelayCommandBinding AlignLeftCommandBinding
        {
            get
            {
                if (null == this._alignLeftCommandBinding)
                {
                    this._alignLeftCommandBinding = new RelayCommandBinding(AlignLeft, this.ExecuteAlignLeft, this.CanExecuteAlign);
                }

                return this._alignLeftCommandBinding;
            }
        }

        private RelayCommandBinding AlignRightCommandBinding
        {
            get
            {
                if (null == this._alignRightCommandBinding)
                {
                    this._alignRightCommandBinding = new RelayCommandBinding(AlignRight, this.ExecuteAlignRight, this.CanExecuteAlign);
                }

                return this._alignRightCommandBinding;
            }
        }

        private RelayCommandBinding DistributeVertCommandBinding
        {
            get
            {
                if (null == this._distributeVertCommandBinding)
                {
                    this._distributeVertCommandBinding = new RelayCommandBinding(DistributeVertically, this.ExecuteDistVert, this.CanExecuteAlign);
                }

                return this._distributeVertCommandBinding;
            }
        }

        private RelayCommandBinding DistributeHorzCommandBinding
        {
            get
            {
                if (null == this._distributeHorzCommandBinding)
                {
                    this._distributeHorzCommandBinding = new RelayCommandBinding(DistributeHorizontally, this.ExecuteDistHorz, this.CanExecuteAlign);
                }

                return this._distributeHorzCommandBinding;
            }
        }

        /// <summary>
        /// Registers all eight bindings with the base adapter; reading each property here is what
        /// creates it.
        /// </summary>
        internal override void AddCommandBindings()
        {
            this.AddCommandBinding(this.AlignTopCommandBinding);
            this.AddCommandBinding(this.AlignBottomCommandBinding);
            this.AddCommandBinding(this.AlignVertCentersCommandBinding);
            this.AddCommandBinding(this.AlignHorzCentersCommandBinding);
            this.AddCommandBinding(this.AlignLeftCommandBinding);
            this.AddCommandBinding(this.AlignRightCommandBinding);
            this.AddCommandBinding(this.DistributeVertCommandBinding);
            this.AddCommandBinding(this.DistributeHorzCommandBinding);
        }

        /// <summary>
        /// All eight commands share this test: with zero or one item selected, every align and
        /// distribute command is disabled.
        /// </summary>
        private bool CanExecuteAlign(object parameter)
        {
            return this._selectionService.SelectionCount > 1;
        }

        /// <summary>
        /// Moves every selected descriptor so its top equals the primary selection's top Y, keeping
        /// each X. For example, a primary at Y=40 sends a control at (10, 90) to (10, 40).
        /// </summary>
        private void ExecuteAlignTop(object parameter)
        {
            // The container comes from the primary selection, so the whole batch of moves is
            // aggregated on one designer under the given label.
            IContainerDesigner container = this._selectionService.PrimarySelectionDesigner.ParentDesigner;
            container.BeginAggregatingChangeOperations("Align top");

            double yLocation = this._selectionService.PrimarySelectionAsControlDescriptor.Location.Y;

            foreach (var controlDescriptor in this._selectionService.CurrentSelectedControlDescriptors)
            {
                controlDescriptor.Location = new SerializablePoint(controlDescriptor.Location.X, yLocation);
            }

            container.EndAggregatingChangeOperations();
        }

        /// <summary>
        /// Aligns bottom edges. The target is the primary's Y plus its height, and each control's
        /// new Y is that target minus its own height. With a primary at Y=100 and height 40 the
        /// target is 140, so a control of height 20 moves to Y=120.
        /// </summary>
        private void ExecuteAlignBottom(object parameter)
        {
            IContainerDesigner container = this._selectionService.PrimarySelectionDesigner.ParentDesigner;
            container.BeginAggregatingChangeOperations("Align bottom");

            double yLocation = this._selectionService.PrimarySelectionAsControlDescriptor.Location.Y + this._selectionService.PrimarySelectionAsControlDescriptor.Size.Height;

            foreach (var controlDescriptor in this._selectionService.CurrentSelectedControlDescriptors)
            {
                controlDescriptor.Location = new SerializablePoint(controlDescriptor.Location.X, yLocation - controlDescriptor.Size.Height);
            }

            container.EndAggregatingChangeOperations();
        }

        /// <summary>
        /// Centers every control vertically on the primary's vertical center by shifting Y by the
        /// gap between the centers. With the primary at Y=100 and height 40 the center is 120. A
        /// control at Y=10 with height 20 has center 20, so the offset is 100 and its new Y is 110.
        /// </summary>
        private void ExecuteAlignVertCenters(object parameter)
        {
            IContainerDesigner container = this._selectionService.PrimarySelectionDesigner.ParentDesigner;
            container.BeginAggregatingChangeOperations("Align center");

            double yLocation = this._selectionService.PrimarySelectionAsControlDescriptor.Location.Y + this._selectionService.PrimarySelectionAsControlDescriptor.Size.Height / 2;

            foreach (var controlDescriptor in this._selectionService.CurrentSelectedControlDescriptors)
            {
                double offset = yLocation - (controlDescriptor.Location.Y + (controlDescriptor.Size.Height / 2));
                controlDescriptor.Location = new SerializablePoint(controlDescriptor.Location.X, controlDescriptor.Location.Y + offset);
            }

            container.EndAggregatingChangeOperations();
        }

        /// <summary>
        /// Same computation on the X axis. The target is the primary's X plus half its width, and
        /// each control shifts horizontally by the difference between that and its own center,
        /// keeping Y.
        /// </summary>
        private void ExecuteAlignHorzCenters(object parameter)
        {
            IContainerDesigner container = this._selectionService.PrimarySelectionDesigner.ParentDesigner;
            container.BeginAggregatingChangeOperations("Align middle");

            double xLocation = this._selectionService.PrimarySelectionAsControlDescriptor.Location.X + this._selectionService.PrimarySelectionAsControlDescriptor.Size.Width / 2;

            foreach (var controlDescriptor in this._selectionService.CurrentSelectedControlDescriptors)
            {
                double offset = xLocation - (controlDescriptor.Location.X + (controlDescriptor.Size.Width / 2));
                controlDescriptor.Location = new SerializablePoint(controlDescriptor.Location.X + offset, controlDescriptor.Location.Y);
            }

            container.EndAggregatingChangeOperations();
        }

        /// <summary>
        /// Sets every selected control's X to the primary's left X, leaving Y unchanged.
        /// </summary>
        private void ExecuteAlignLeft(object parameter)
        {
            IContainerDesigner container = this._selectionService.PrimarySelectionDesigner.ParentDesigner;
            container.BeginAggregatingChangeOperations("Align left");

            double xLocation = this._selectionService.PrimarySelectionAsControlDescriptor.Location.X;

            foreach (var controlDescriptor in this._selectionService.CurrentSelectedControlDescriptors)
            {
                controlDescriptor.Location = new SerializablePoint(xLocation, controlDescriptor.Location.Y);
            }

            container.EndAggregatingChangeOperations();
        }

        /// <summary>
        /// Aligns right edges. The target is the primary's X plus its width, and each control
        /// shifts by the target minus its own right edge. A primary at X=50 with width 100 gives
        /// 150, so a control at X=0 with width 30 shifts by 120 to X=120.
        /// </summary>
        private void ExecuteAlignRight(object parameter)
        {
            IContainerDesigner container = this._selectionService.PrimarySelectionDesigner.ParentDesigner;
            container.BeginAggregatingChangeOperations("Align right");

            double xLocation = this._selectionService.PrimarySelectionAsControlDescriptor.Location.X + this._selectionService.PrimarySelectionAsControlDescriptor.Size.Width;

            foreach (var controlDescriptor in this._selectionService.CurrentSelectedControlDescriptors)
            {
                double offset = xLocation - (controlDescriptor.Location.X + controlDescriptor.Size.Width);
                controlDescriptor.Location = new SerializablePoint(controlDescriptor.Location.X + offset, controlDescriptor.Location.Y);
            }

            container.EndAggregatingChangeOperations();
        }

        /// <summary>
        /// Spreads the selected control descriptors so the gaps between them are equal, keeping the
        /// topmost one in place and keeping their order by Y.
        /// </summary>
        private void ExecuteDistVert(object parameter)
        {
            // The query is deferred, so Count, First and each foreach below re-run the filter and
            // the sort. OrderBy buffers and sorts at the start of every enumeration, so moving
            // items inside the final loop does not reorder that loop. OfType drops selected items
            // that are not control descriptors, which is why the count is checked again even
            // though CanExecuteAlign already required more than one selected item.
            var controlDescriptorsSorted = this._selectionService
                .CurrentSelection
                .OfType<IControlDescriptor>()
                .Select(controlDescriptor => new { controlDescriptor, itemTop = controlDescriptor.Location.Y })
                .OrderBy(b => b.itemTop)
                .Select(b => b.controlDescriptor);

            if (controlDescriptorsSorted.Count() > 1)
            {
                IContainerDesigner container = this._selectionService.PrimarySelectionDesigner.ParentDesigner;
                container.BeginAggregatingChangeOperations("Distribute Vertically");

                // Finds the highest top, the lowest bottom edge and the sum of heights. maxYY is
                // the largest Y plus height, which need not belong to the last item in sort order.
                double minY = double.MaxValue;
                double maxYY = double.MinValue;
                double combinedHeight = 0;

                foreach (var controlDescriptor in controlDescriptorsSorted)
                {
                    minY = System.Math.Min(minY, controlDescriptor.Location.Y);
                    maxYY = System.Math.Max(maxYY, controlDescriptor.Location.Y + controlDescriptor.Size.Height);

                    combinedHeight += controlDescriptor.Size.Height;
                }

                // The free space is split over count minus one gaps and clamped to zero, so
                // overlapping controls end up stacked edge to edge. For example, tops 0, 15 and 50
                // with heights 10, 10 and 20 give minY 0, maxYY 70 and combined height 40, so
                // space = (70 − 0 − 40) / 2 = 15.
                double space = System.Math.Max(
                    0,
                    (maxYY - minY - combinedHeight) / (controlDescriptorsSorted.Count() - 1));

                // Placement starts at the first item's top, so that item stays put. Each item
                // moves to runningLocation, which then advances by that item's height plus the
                // gap. In the example above the items land at 0, 25 and 50. When the heights
                // exceed the span, the gap is zero and the stack can end below the original
                // bottom.
                double runningLocation = controlDescriptorsSorted.First().Location.Y;

                foreach (var controlDescriptor in controlDescriptorsSorted)
                {
                    double offset = runningLocation - controlDescriptor.Location.Y;
                    controlDescriptor.Location = new SerializablePoint(controlDescriptor.Location.X, controlDescriptor.Location.Y + offset);
                    runningLocation += controlDescriptor.Size.Height + space;
                }

                container.EndAggregatingChangeOperations();
            }
        }

        /// <summary>
        /// Horizontal counterpart of ExecuteDistVert: the same deferred sorted query, here ordered
        /// by X, with widths in place of heights and the leftmost control kept in place.
        /// </summary>
        private void ExecuteDistHorz(object parameter)
        {
            var controlDescriptorsSorted = this._selectionService
                .CurrentSelection
                .OfType<IControlDescriptor>()
                .Select(controlDescriptor => new { controlDescriptor, itemLeft = controlDescriptor.Location.X })
                .OrderBy(b => b.itemLeft)
                .Select(b => b.controlDescriptor);

            if (controlDescriptorsSorted.Count() > 1)
            {
                IContainerDesigner container = this._selectionService.PrimarySelectionDesigner.ParentDesigner;
                container.BeginAggregatingChangeOperations("Distribute horizontally");

                double minX = double.MaxValue;
                double maxX = double.MinValue;
                double combinedWidth = 0;

                foreach (var controlDescriptor in controlDescriptorsSorted)
                {
                    minX = System.Math.Min(minX, controlDescriptor.Location.X);
                    maxX = System.Math.Max(maxX, controlDescriptor.Location.X + controlDescriptor.Size.Width);

                    combinedWidth += controlDescriptor.Size.Width;
                }

                // The gap is (rightmost right edge − leftmost X − total width) / (count − 1),
                // floored at zero. For lefts 0, 30 and 100 with widths 20, 20 and 40 that is (140
                // − 0 − 80) / 2 = 30, giving new lefts 0, 50 and 100.
                double space = System.Math.Max(
                    0,
                    (maxX - minX - combinedWidth) / (controlDescriptorsSorted.Count() - 1));

                double runningLocation = controlDescriptorsSorted.First().Location.X;

                foreach (var controlDescriptor in controlDescriptorsSorted)
                {
                    double offset = runningLocation - controlDescriptor.Location.X;
                    controlDescriptor.Location = new SerializablePoint(controlDescriptor.Location.X + offset, controlDescriptor.Location.Y);
                    runningLocation += controlDescriptor.Size.Width + space;
                }

                container.EndAggregatingChangeOperations();
            }
        }
        #endregion Command implementations
    }
}
