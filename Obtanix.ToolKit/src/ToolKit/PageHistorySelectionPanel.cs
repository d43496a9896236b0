/*
 * Lists page-history entries and reports which one the user picks. The owner fills the list
 * through UpdatePageNames, which stores each entry's Guid in its row's Tag. A click on the single
 * selected row raises SelectedPageChanged with that Guid, and the close button raises
 * CloseRequested. Rows are owner-drawn, and the row under the pointer is painted blue with a line
 * beneath its text.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections.Generic;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    public partial class PageHistorySelectionPanel : UserControl
    {
        public event Action<Guid> SelectedPageChanged;

        public event Action CloseRequested;

        public PageHistorySelectionPanel()
        {
            InitializeComponent();
            // The cross is drawn in code, and the button's centred background layout places the
            // 8×8 image inside the 16×16 button.
            _closeButton.BackgroundImage = GetCloseButtonImage();

            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        /// <summary>
        /// Replaces every row with the given pairs in list order; an empty list leaves the view
        /// empty. The finally block restores the cursor even if adding a row throws.
        /// </summary>
        internal void UpdatePageNames(List<KeyValuePair<Guid, string>> pageNames)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                _listView.Items.Clear();

                foreach (var pair in pageNames)
                {
                    ListViewItem item = new ListViewItem(pair.Value, 0);
                    item.Tag = pair.Key;
                    _listView.Items.Add(item);
                }
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Draws two diagonal 2-pixel lines corner to corner on an 8×8 bitmap, giving an X in the
        /// caption text colour.
        /// </summary>
        private Image GetCloseButtonImage()
        {
            Bitmap bitmap = new Bitmap(8, 8);
            Graphics graphics = Graphics.FromImage(bitmap);
            Pen pen = new Pen(SystemColors.ActiveCaptionText, 2.0f);
            graphics.DrawLine(pen, 0, 0, bitmap.Width - 1, bitmap.Height - 1);
            graphics.DrawLine(pen, 0, bitmap.Height - 1, bitmap.Width - 1, 0);
            pen.Dispose();
            return bitmap;
        }

        void _listView_Click(object sender, EventArgs e)
        {
            // Nothing is raised when no handler is attached or when the click leaves no row
            // selected.
            if (SelectedPageChanged != null &&
                _listView.SelectedItems.Count == 1)
            {
                // The Tag is always a Guid because UpdatePageNames stores the pair's key there.
                SelectedPageChanged((Guid)_listView.SelectedItems[0].Tag);
            }
        }

        void _listView_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            Brush brush = SystemBrushes.WindowText;

            StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
            format.Trimming = StringTrimming.EllipsisCharacter;

            if ((e.State & ListViewItemStates.Hot) != 0)
            {
                SizeF stringSize = e.Graphics.MeasureString(e.Item.Text, e.Item.Font);
                float width = stringSize.Width * 0.95f;

                float strikeoutHeight;
                // Works out to Bottom − Height + textHeight, which is Top + textHeight, so the
                // line runs just below the text. With bounds top 20, height 17 and text height 13,
                // it sits at y = 33.
                strikeoutHeight = e.Bounds.Bottom - (e.Bounds.Height - stringSize.Height);

                e.Graphics.DrawLine(Pens.Blue, e.Bounds.X, strikeoutHeight, e.Bounds.X + width, strikeoutHeight);
                brush = Brushes.Blue;
            }

            e.Graphics.DrawString(e.Item.Text, e.Item.Font, brush, e.Bounds, format);

            brush = null;
        }

        /// <summary>
        /// Keeps the single header-less column 2 pixels narrower than the client area, so row text
        /// and its ellipsis follow the list's width.
        /// </summary>
        void _listView_ClientSizeChanged(object sender, EventArgs e)
        {
            _listView.Columns[0].Width = _listView.ClientSize.Width - 2;
        }

        void _closeButton_Click(object sender, EventArgs e)
        {
            if (CloseRequested != null)
            {
                CloseRequested();
            }
        }
    }
}
