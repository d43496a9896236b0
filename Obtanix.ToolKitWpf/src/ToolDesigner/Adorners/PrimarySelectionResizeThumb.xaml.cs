using System;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using System.Windows;


namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// PrimarySelectionResizeThumb is a wrapper for the control Thumb class.
    /// </summary>
    public partial class PrimarySelectionResizeThumb : Thumb
    {
        /// <summary>
        /// Object constructor.
        /// </summary>
        public PrimarySelectionResizeThumb()
        {
            // Loads the XAML part of this Thumb.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PrimarySelectionResizeThumb" /> class with the specified cursor.
        /// </summary>
        /// <param name="cursor">The cursor to use with this Thumb.</param>
        public PrimarySelectionResizeThumb(Cursor cursor)
            : this()
        {
            // The cursor is set after InitializeComponent so it overrides any value from the XAML.
            Cursor = cursor;
        }
    }
}
