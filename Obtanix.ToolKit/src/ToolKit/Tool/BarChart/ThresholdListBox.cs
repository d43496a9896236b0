/*
 * Shows a ThresholdCollection in an owner-drawn list box. Each row has a square filled with the
 * threshold's AboveColor, or an error image when its parameter does not exist, followed by its
 * label. The rows in the base ListBox are a copy of the collection: assigning Items rebuilds them
 * and subscribes to ListChanged, and the handler then adds, removes, repaints or rebuilds rows as
 * the collection reports changes. Adding a threshold selects its row. Deleting the selected row
 * first moves the selection to a neighbour, then removes the row. Right-clicks and focus entry
 * also set the selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Windows.Markup;
using System.Windows;

using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Tool.BarChart
{
    /// <summary>
    /// Lists the thresholds of a display chart, each drawn with its colour and label
    /// </summary>
    [Serializable]
    public class ThresholdListBox : ListBox, ISerializable
    {
        #region Member Variables
        /// <summary>
        /// Collection being displayed; it is replaced through the Items setter, which also moves
        /// the ListChanged subscription to the new collection.
        /// </summary>
        ThresholdCollection _thresholdCollection = new ThresholdCollection();
        #endregion

        #region Constructors
        public ThresholdListBox()
        {
            // OnDrawItem only runs when owner drawing is on; the fixed mode gives every row the
            // same height, and that height sizes the colour square.
            this.DrawMode = DrawMode.OwnerDrawFixed;
            this.SelectionMode = SelectionMode.One;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
        #region Destructor
        /// <summary>
        /// Deserialization only runs the default constructor, so a restored control starts with an
        /// empty collection.
        /// </summary>
        private ThresholdListBox(SerializationInfo info, StreamingContext context)
            : this()
        {
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check stops a repeated Dispose call from unhooking the handler again;
            // base disposal still runs on every call.
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    _thresholdCollection.ListChanged -= _thresholdCollection_ListChanged;
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #endregion

        #region Properties
        /// <summary>
        /// Marks the constructor's value as the default, so the designer does not write it into
        /// generated code.
        /// </summary>
        [DefaultValue(DrawMode.OwnerDrawFixed)]
        public override DrawMode DrawMode
        {
            get
            {
                return base.DrawMode;
            }
            set
            {
                base.DrawMode = value;
            }
        }

        [DefaultValue(SelectionMode.One)]
        public override SelectionMode SelectionMode
        {
            get
            {
                return base.SelectionMode;
            }
            set
            {
                base.SelectionMode = value;
            }
        }

        public ThresholdCollection Items
        {
            get
            {
                return _thresholdCollection;
            }
            set
            {
                // Order matters: detach from the old collection so its later changes no longer
                // reach this list, rebuild the rows, then attach to the new collection.
                _thresholdCollection.ListChanged -= _thresholdCollection_ListChanged;
                _thresholdCollection = value;
                ResetBaseList();
                _thresholdCollection.ListChanged += _thresholdCollection_ListChanged;
            }
        }

        /// <summary>
        /// Gets or Sets the selected Threshold
        /// </summary>
        new public Threshold SelectedItem
        {
            get
            {
                // Null when nothing is selected or when the selected row is not a Threshold.
                return base.SelectedItem as Threshold;
            }
            set
            {
                base.SelectedItem = value;
            }
        }
        #endregion

        #region Events
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);

            // When focus arrives with nothing selected, the first row is selected, which raises
            // SelectedIndexChanged so listeners get an item to show.
            if (this.SelectedIndex < 0 && base.Items.Count > 0)
            {
                this.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Select the item that was right clicked
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // IndexFromPoint returns -1 (ListBox.NoMatches) for a click below the last row,
                // and that clears the selection.
                SelectedIndex = IndexFromPoint(new System.Drawing.Point(e.X, e.Y));
            }
            base.OnMouseDown(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);

            // Checked against the collection, not the base rows, so an index with no threshold
            // behind it draws nothing.
            if ((e.Index < 0) || (e.Index >= Items.Count))
            {
                return;
            }

            e.DrawBackground();
            e.DrawFocusRectangle();

            // The square is inset 1 pixel and its side is the row height minus 3. For a 13-pixel
            // row it is 10x10 at X+1, and the label starts at X+14.
            Rectangle square = new Rectangle(e.Bounds.X + 1, e.Bounds.Y + 1, e.Bounds.Height - 3, e.Bounds.Height - 3);
            Threshold threshold = Items[e.Index];

            // Selected rows use the highlight text colour so the label stays readable on the
            // highlight background.
            Brush b = (e.State & DrawItemState.Selected) == 0 ? SystemBrushes.WindowText : SystemBrushes.HighlightText;

            if (threshold.ParameterDoesNotExist == true)
            {
                e.Graphics.DrawImage(Obtanix.ToolKit.Properties.Resources.Error, square);
            }
            else
            {
                // A brush and a pen are created for each row and disposed right after drawing.
                Brush bru = new SolidBrush(threshold.AboveColor.DrawingColor);
                Pen p = new Pen(System.Drawing.Color.Black);

                e.Graphics.FillRectangle(bru, square);
                e.Graphics.DrawRectangle(p, square);

                bru.Dispose();
                p.Dispose();
            }

            e.Graphics.DrawString(threshold.Label.ToString(), e.Font, b, square.Right + 3, e.Bounds.Y);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds the base rows in collection order; used when Items is assigned and on Reset and
        /// ItemMoved notifications.
        /// </summary>
        void ResetBaseList()
        {
            base.Items.Clear();
            foreach (Threshold dataPoint in _thresholdCollection)
            {
                base.Items.Add(dataPoint);
            }
        }

        void _thresholdCollection_ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    base.Items.Add(e.ThresholdItem);
                    SelectedItem = e.ThresholdItem;
                    break;
                case ListChangedType.ItemChanged:
                    Invalidate();
                    break;
                case ListChangedType.ItemDeleted:
                    // The neighbour is chosen while the row is still in the base list. With rows
                    // A, B, C: deleting selected A (index 0) selects B, which becomes index 0
                    // after removal. Deleting selected C (index 2) selects B at index 1. Deleting
                    // the only row sets -1 and clears the selection.
                    if (e.ThresholdItem == SelectedItem)
                    {
                        int index = base.Items.IndexOf(e.ThresholdItem);
                        if (index == 0 && base.Items.Count > 1)
                        {
                            SelectedIndex = 1;
                        }
                        else
                        {
                            SelectedIndex = index - 1;
                        }
                    }
                    base.Items.Remove(e.ThresholdItem);
                    break;
                case ListChangedType.Reset:
                    ResetBaseList();
                    break;
                case ListChangedType.ItemMoved:
                    ResetBaseList();
                    break;
                default:
                    break;
            }
        }
        #endregion
    } // public class...


} // namespace
