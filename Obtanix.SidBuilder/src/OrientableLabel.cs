/*
 * Draws label text itself, either normally, upside down, or vertically in either direction.
 * TextTrimming and TextFormat live in one shared StringFormat, and on every paint TextAlign is
 * copied into it, mirrored when RightToLeft is Yes. Each property setter repaints at once through
 * CreateGraphics when the control exists, then raises its change event. OnPaint and the setters
 * both end in PaintText, which sets the transform, draws the text and resets the transform.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;


namespace Obtanix.SidBuilder
{
	public class OrientableLabel : System.Windows.Forms.Label
	{
		/// <summary>
		/// The values equal the StringFormatFlags NoClip and NoWrap bits, which lets TextFormat
		/// cast between the two types directly.
		/// </summary>
		[Flags]
		public enum StringFormats
		{
			None			= 0,
			NoClip			= 0x00004000,
			NoWrap			= 0x00001000
		}

		/// <summary>
		/// Specifies the direction of the text in a Label
		/// </summary>
		public enum TextDir
		{
			/// <summary>
			/// The text is displayed in the normal way, horizontally with the characters running from left to right.
			/// </summary>
			Normal,
			/// <summary>
			/// The text is displayed upsidedown. This is equivalent to a 180 degree rotation of normal text.
			/// </summary>
			UpsideDown,
			/// <summary>
			/// The text is displayed vertically (so that it could be read if your head were on your left shoulder).
			/// </summary>
			Left,
			/// <summary>
			/// The text is displayed vertically (so that it could be read if your head were on your right shoulder).
			/// </summary>
			Right
		}

		/// <summary>
		///  Component Designer required variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private readonly StringFormat _stringFormat = new StringFormat();
		private TextDir _textDirection;

		/// <summary>
		/// UserPaint with double buffering sends all drawing through OnPaint. ResizeRedraw repaints
		/// on every resize because the layout box depends on the client size.
		/// </summary>
		public OrientableLabel()
		{
			InitializeComponent();
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			UseMnemonic = false;

			ResizeRedraw = true;
		}

		/// <summary>
		/// Assigning each property to itself once the control exists runs the setters again with
		/// Created true, so the current values get painted and the change events fire.
		/// </summary>
		protected override void OnCreateControl()
		{
            base.OnCreateControl();

            TextDirection = TextDirection;
			TextTrimming = TextTrimming;
			TextFormat = TextFormat;
		}
		#region Clean Up Resources
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The IsDisposed guard keeps a second Dispose from disposing components again, while
			// the base call still runs each time.
			if( !IsDisposed )
			{
				if( disposing )
				{
					if(components != null)
					{
						components.Dispose();
					}
				}
			}
			base.Dispose(disposing);
		}

		#endregion
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();
		}
		#endregion

        #region public events and properties

        public event EventHandler TextDirectionChanged;
        public event EventHandler TextTrimmingChanged;
        public event EventHandler TextFormatChanged;

        /// <summary>
		/// Controls the orientation of the text.
		/// </summary>
		[Browsable(true)]
		[Category("Appearance")]
		[Description("Orientation of the Text.")]
		[DefaultValue(TextDir.Normal)]
		[DisplayName("Text Direction")]
		public TextDir TextDirection
		{
			get { return _textDirection; }
			set
			{
				_textDirection = value;

				if (Created)
				{
					Graphics g = CreateGraphics();
					g.Clear(BackColor);
					PaintText(g);
				}

                if (TextDirectionChanged != null) TextDirectionChanged(this, new EventArgs());
			}
		}

		[Browsable(true)]
		[Category("Appearance")]
		[Description("How the text is displayed if it exceeds the length of label.")]
		[DefaultValue(StringTrimming.Character)]
		[DisplayName("Text Trimming")]
		public StringTrimming TextTrimming
		{
			get { return _stringFormat.Trimming; }
			set
			{
				_stringFormat.Trimming = value;

				if (Created)
				{
					Graphics g = CreateGraphics();
					g.Clear(BackColor);
					PaintText(g);
				}

                if (TextTrimmingChanged != null) TextTrimmingChanged(this, new EventArgs());
			}
		}

		[Category("Appearance")]
		[Description("Specifies the display and layout information for label.")]
		[DefaultValue(StringFormats.None)]
		[DisplayName("Text Format")]
		public StringFormats TextFormat
		{
			get { return (StringFormats)_stringFormat.FormatFlags; }
			set
			{
				_stringFormat.FormatFlags = (StringFormatFlags)value;

				if (Created)
				{
					Graphics g = CreateGraphics();
					g.Clear(BackColor);
					PaintText(g);
				}

                if (TextFormatChanged != null) TextFormatChanged(this, new EventArgs());
			}
		}

        #endregion

	    protected override void OnPaint(PaintEventArgs pe)
		{
			PaintText(pe.Graphics);
		}

		/// <summary>
		/// Rotation is set before the translation. Because TranslateTransform prepends by default,
		/// the translation applies first and moves the rotated text back into view. Example: on a
		/// 100×20 upside-down label, point (0, 0) moves to (-100, -20), then the 180° turn puts it
		/// at (100, 20), the bottom-right corner.
		/// </summary>
		private void PaintText(Graphics g)
		{
			SetStringFormat();

			if (_textDirection == TextDir.UpsideDown)
			{
				g.RotateTransform(180);
				g.TranslateTransform(-ClientRectangle.Width, -ClientRectangle.Height);
			}
			else if (_textDirection == TextDir.Left)
			{
				g.RotateTransform(270);
				g.TranslateTransform(-ClientRectangle.Height, 0);
			}
			else if (_textDirection == TextDir.Right)
			{
				g.RotateTransform(90);
				g.TranslateTransform(0, -ClientRectangle.Width);
			}

			// Disabled text is drawn twice for an embossed look: first a light copy shifted one
			// pixel right and down, then a darker copy in place. The darker copy uses the system
			// contrast colour on the default control background.
			if (Enabled == true)
			{
				g.DrawString(Text, Font, new SolidBrush(ForeColor), GetModifiedClientRectangle(), _stringFormat);
			}
			else
			{
			    Rectangle rClientRectangle = GetModifiedClientRectangle();
				Rectangle r = new Rectangle(rClientRectangle.X + 1, rClientRectangle.Y + 1, rClientRectangle.Width,
                                            rClientRectangle.Height);

			    g.DrawString(Text, Font, new SolidBrush(ControlPaint.LightLight(BackColor)), r, _stringFormat);

			    if (Color.Equals(BackColor, SystemColors.Control))
				{
					g.DrawString(Text, Font, new SolidBrush(ControlPaint.ContrastControlDark), rClientRectangle, _stringFormat);
				}
				else
				{
					g.DrawString(Text, Font, new SolidBrush(ControlPaint.Dark(BackColor)), rClientRectangle, _stringFormat);
				}
			}

			// Resetting leaves the Graphics unrotated for whatever draws with it next.
			g.ResetTransform();
		}

		/// <summary>
		/// For vertical text, width and height swap so the layout box lines up with the rotated
		/// axes: a 20×100 label gets a 100×20 box.
		/// </summary>
		private Rectangle GetModifiedClientRectangle()
		{
			if (_textDirection == TextDir.Normal || _textDirection == TextDir.UpsideDown)
			{
				return ClientRectangle;
			}

			return new Rectangle(ClientRectangle.Y, ClientRectangle.X, ClientRectangle.Height, ClientRectangle.Width);
		}

		/// <summary>
		/// Runs on every paint, so TextAlign changes take effect without a setter. With RightToLeft
		/// set to Yes, left and right alignments swap and centred ones stay. Alignment then holds
		/// the horizontal placement and LineAlignment the vertical one.
		/// </summary>
		private void SetStringFormat()
		{
			ContentAlignment a = TextAlign;

			if (RightToLeft == RightToLeft.Yes)
			{
				if (a == ContentAlignment.BottomLeft)
				{
					a = ContentAlignment.BottomRight;
				}
				else if (a == ContentAlignment.BottomRight)
				{
					a = ContentAlignment.BottomLeft;
				}
				else if (a == ContentAlignment.MiddleLeft)
				{
					a = ContentAlignment.MiddleRight;
				}
				else if (a == ContentAlignment.MiddleRight)
				{
					a = ContentAlignment.MiddleLeft;
				}
				else if (a == ContentAlignment.TopLeft)
				{
					a = ContentAlignment.TopRight;
				}
				else if (a == ContentAlignment.TopRight)
				{
					a = ContentAlignment.TopLeft;
				}
			}

			switch (a)
			{
				case ContentAlignment.BottomCenter:
				{
					_stringFormat.Alignment = StringAlignment.Center;
					_stringFormat.LineAlignment = StringAlignment.Far;
					break;
				}
				case ContentAlignment.BottomLeft:
				{
					_stringFormat.Alignment = StringAlignment.Near;
					_stringFormat.LineAlignment = StringAlignment.Far;
					break;
				}
				case ContentAlignment.BottomRight:
				{
					_stringFormat.Alignment = StringAlignment.Far;
					_stringFormat.LineAlignment = StringAlignment.Far;
					break;
				}
				case ContentAlignment.MiddleCenter:
				{
					_stringFormat.Alignment = StringAlignment.Center;
					_stringFormat.LineAlignment = StringAlignment.Center;
					break;
				}
				case ContentAlignment.MiddleLeft:
				{
					_stringFormat.Alignment = StringAlignment.Near;
					_stringFormat.LineAlignment = StringAlignment.Center;
					break;
				}
				case ContentAlignment.MiddleRight:
				{
					_stringFormat.Alignment = StringAlignment.Far;
					_stringFormat.LineAlignment = StringAlignment.Center;
					break;
				}
				case ContentAlignment.TopCenter:
				{
					_stringFormat.Alignment = StringAlignment.Center;
					_stringFormat.LineAlignment = StringAlignment.Near;
					break;
				}
				case ContentAlignment.TopLeft:
				{
					_stringFormat.Alignment = StringAlignment.Near;
					_stringFormat.LineAlignment = StringAlignment.Near;
					break;
				}
				case ContentAlignment.TopRight:
				{
					_stringFormat.Alignment = StringAlignment.Far;
					_stringFormat.LineAlignment = StringAlignment.Near;
					break;
				}
			}
		}
	}
}
