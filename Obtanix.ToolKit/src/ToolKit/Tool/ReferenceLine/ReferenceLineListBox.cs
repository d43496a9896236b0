/*
 * Displays a ReferenceLineCollection in an owner-drawn list box. Each row shows a square in the
 * line's colour, or an error image for a Parameter line whose parameter does not exist. After the
 * square comes the parameter's display name for Parameter lines, or the constant value for other
 * lines. The base ListBox rows copy the collection through its ListChanged event, which the
 * collection raises after inserts, removals and clears, and when a contained line reports a
 * change. The handler appends and selects added lines, repaints on changes, picks a neighbouring
 * selection before removing a deleted row, and rebuilds the rows on reset or move.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Forms;

using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Tool.ReferenceLine
{
    [Serializable]
    public class ReferenceLineListBox : ListBox, ISerializable
    {
        #region Member Variables
        /// <summary>
        /// Collection shown by this list; the rows in base.Items are kept as a copy of it.
        /// </summary>
        ReferenceLineCollection _referenceLineCollection = new ReferenceLineCollection();
        #endregion

        #region Constructors
        public ReferenceLineListBox()
        {
            this.DrawMode = DrawMode.OwnerDrawFixed;
            this.SelectionMode = SelectionMode.One;
            // Subscribing here means the default collection is mirrored from the start, so lines
            // added before Items is assigned also appear.
            _referenceLineCollection.ListChanged += _referenceLineCollection_ListChanged;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
        #region Destructor

        /// <summary>
        /// Deserialization only runs the default constructor, so a restored control starts with an
        /// empty, subscribed collection.
        /// </summary>
        private ReferenceLineListBox(SerializationInfo info, StreamingContext context)
            : this()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    // Unhooking here means the collection, which can be passed in from outside, no
                    // longer calls into a disposed list box.
                    _referenceLineCollection.ListChanged -= _referenceLineCollection_ListChanged;
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #endregion

        #region Properties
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

        /// <summary>
        /// Marks the constructor's value as the default, so the designer does not write it into
        /// generated code.
        /// </summary>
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

        public ReferenceLineCollection Items
        {
            get
            {
                return _referenceLineCollection;
            }
            set
            {
                // Order matters: detach from the old collection, rebuild the rows from the new
                // one, then attach, so only the current collection drives the rows.
                _referenceLineCollection.ListChanged -= _referenceLineCollection_ListChanged;
                _referenceLineCollection = value;
                ResetBaseList();
                _referenceLineCollection.ListChanged += _referenceLineCollection_ListChanged; ;
            }
        }

        /// <summary>
        /// Gets or Sets the selected ReferenceLine
        /// </summary>
        new public ReferenceLine SelectedItem
        {
            get
            {
                // Null when nothing is selected or when the selected row is not a ReferenceLine.
                return base.SelectedItem as ReferenceLine;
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

            // Checked against the collection, not the base rows, so an index with no line behind
            // it draws nothing.
            if ((e.Index < 0) || (e.Index >= Items.Count))
            {
                return;
            }
            e.DrawBackground();
            e.DrawFocusRectangle();

            // The square is inset 1 pixel and its side is the row height minus 3. For a 13-pixel
            // row it is 10x10 at X+1, and the text starts at X+14.
            Rectangle square = new Rectangle(e.Bounds.X + 1, e.Bounds.Y + 1, e.Bounds.Height - 3, e.Bounds.Height - 3);
            ReferenceLine temp = Items[e.Index];

            Brush b = (e.State & DrawItemState.Selected) == 0 ? SystemBrushes.WindowText : SystemBrushes.HighlightText;

            // The error image is used only for Parameter lines; lines of other types always get
            // their colour square.
            if (temp.Type.Equals(ReferenceLine.ReferenceLineType.Parameter) && temp.ParameterDoesNotExist == true)
            {
                e.Graphics.DrawImage(Obtanix.ToolKit.Properties.Resources.Error, square);
            }
            else
            {
                Brush bru = new SolidBrush(temp.ReferenceLineColor.DrawingColor);
                Pen p = new Pen(System.Drawing.Color.Black);

                e.Graphics.FillRectangle(bru, square);
                e.Graphics.DrawRectangle(p, square);

                bru.Dispose();
                p.Dispose();
            }
            // Parameter lines are labelled by the parameter's display name, and other types by the
            // constant value's string form.
            string displayValue = temp.Type.Equals(ReferenceLine.ReferenceLineType.Parameter) ? temp.ParameterName.DisplayName : temp.ConstantValue.ToString();
            e.Graphics.DrawString(displayValue, e.Font, b, square.Right + 3, e.Bounds.Y);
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
            foreach (ReferenceLine referenceLine in _referenceLineCollection)
            {
                base.Items.Add(referenceLine);
            }
        }

        void _referenceLineCollection_ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    base.Items.Add(e.ReferenceLineItem);
                    SelectedItem = e.ReferenceLineItem;
                    break;
                case ListChangedType.ItemChanged:
                    // ItemChanged comes from a contained line's ReferenceLineChanged notification;
                    // the row object is unchanged, so a repaint is enough.
                    Invalidate();
                    break;
                case ListChangedType.ItemDeleted:
                    // The collection reports the deletion after removing the line, but the row is
                    // still in base.Items, so its index can be found. With rows A, B, C: deleting
                    // selected A selects B, and deleting selected C selects B. Deleting the only
                    // row sets -1 and clears the selection.
                    if (e.ReferenceLineItem == SelectedItem)
                    {
                        int index = base.Items.IndexOf(e.ReferenceLineItem);
                        if (index == 0 && base.Items.Count > 1)
                        {
                            SelectedIndex = 1;
                        }
                        else
                        {
                            SelectedIndex = index - 1;
                        }
                    }
                    base.Items.Remove(e.ReferenceLineItem);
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
    }
}
