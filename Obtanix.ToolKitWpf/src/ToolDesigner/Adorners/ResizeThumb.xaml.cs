using System;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// ResizeThumb is a wrapper for the WPF API Thumb class.
    /// </summary>
    public partial class ResizeThumb : Thumb
    {
        #region Constants

        /// <summary>
        /// Gets the resizer thumb height or width.
        /// </summary>
        public const double ThumbHeightAndWidth = 6;

        #endregion

        #region Constructors

        /// <summary>
        /// Object constructor.
        /// </summary>
        public ResizeThumb()
        {
            // Loads the XAML part of this Thumb.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ResizeThumb" /> class with the specified cursor.
        /// </summary>
        /// <param name="cursor">The cursor to use with this Thumb.</param>
        public ResizeThumb(Cursor cursor)
            : this()
        {
            // Set after InitializeComponent so it overrides the XAML, letting each edge or corner
            // handle show its own resize cursor.
            Cursor = cursor;
        }

        #endregion
    }
}
