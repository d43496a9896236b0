using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Provides a colored wrapper for logically grouping controls.
    /// </summary>
    public partial class ColorizableGroupPanel : UserControl
    {
        #region Fields
        /// <summary>
        /// Child of the body rectangle, placed over its top edge; every Header property reads and
        /// writes this rectangle.
        /// </summary>
        private RectangleControl _headerRectangle;
        /// <summary>
        /// Fills the control and is anchored on all sides; FillColor and BorderColor read and write
        /// this rectangle.
        /// </summary>
        private RectangleControl _bodyRectangle;
        #endregion

        #region Constructors
        public ColorizableGroupPanel()
        {
            // Set before InitializeComponent so a Transparent BackColor can be assigned to this
            // control without an exception.
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            InitializeComponent();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the color of the header portion of the control
        /// </summary>
        public Color HeaderColor
        {
            get
            {
                return _headerRectangle.FillColor;
            }
            set
            {
                _headerRectangle.FillColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the header gradient fill
        /// </summary>
        [DefaultValue(false)]
        public Boolean GradientFillHeader
        {
            get
            {
                return _headerRectangle.GradientFill;
            }
            set
            {
                _headerRectangle.GradientFill = value;
            }
        }

        /// <summary>
        /// Gets or sets the header string.
        /// </summary>
        public String HeaderText
        {
            get
            {
                return _headerRectangle.TextString;
            }
            set
            {
                _headerRectangle.TextString = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the text in the header.
        /// </summary>
        public Color HeaderTextColor
        {
            get
            {
                return _headerRectangle.TextColor;
            }
            set
            {
                _headerRectangle.TextColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the header font
        /// </summary>
        public Font HeaderTextFont
        {
            get
            {
                return _headerRectangle.Font;
            }
            set
            {
                // Changes only the header's font; the panel's own Font stays as it is.
                _headerRectangle.Font = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the border around the control.
        /// </summary>
        public Color HeaderBorderColor
        {
            get
            {
                return _headerRectangle.BorderColor;
            }
            set
            {
                _headerRectangle.BorderColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the fill color of the remainder of the rectangle.
        /// </summary>
        public Color FillColor
        {
            get
            {
                return _bodyRectangle.FillColor;
            }
            set
            {
                // The body fill must be opaque: Transparent throws ArgumentException, while
                // HeaderColor accepts any color.
                if (value == Color.Transparent)
                {
                    throw new ArgumentException("This control does not support transparency.");
                }
                _bodyRectangle.FillColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the border color of the entire rectangle.
        /// </summary>
        public Color BorderColor
        {
            get
            {
                return _bodyRectangle.BorderColor;
            }
            set
            {
                _bodyRectangle.BorderColor = value;
            }
        }
        #endregion

        /// <summary>
        /// Disposes the designer container; the child rectangles are disposed by the base class as
        /// members of Controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
