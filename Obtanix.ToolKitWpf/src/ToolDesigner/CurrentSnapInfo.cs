/*
 * Tracks the current snap target, either as rounded edge coordinates of an element (Top/Bottom,
 * Left/Right) or as a single X or Y line, and answers whether a value lies on it. The Set methods
 * switch modes by clearing some of the other mode's fields. IsAdornerNeeded compares a value
 * against whichever mode is active. The ToSnapOrNotToSnap checks test a desired position against X
 * or Y within SnapDistance.
 */
using System;
using System.Windows;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.ToolDesigner.Designers;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    public class CurrentSnapInfo
    {
        public int? Top
        {
            get;
            private set;
        }

        public int? Bottom
        {
            get;
            private set;
        }

        public int? Left
        {
            get;
            private set;
        }

        public int? Right
        {
            get;
            private set;
        }

        public int? X
        {
            get;
            private set;
        }

        public int? Y
        {
            get;
            private set;
        }

        /// <summary>
        /// Rounds halves away from zero. Bottom uses the unrounded top plus the element's Height,
        /// so top 10.4 with height 20.3 gives Top 10 and Bottom 31. Only Y is cleared; Left, Right
        /// and X keep their values.
        /// </summary>
        internal void SetTopAndCalcualteBottom(double topCoordinate, FrameworkElement element)
        {
           this.Top = (int)Math.Round(topCoordinate,MidpointRounding.AwayFromZero);
           this.Bottom = (int)Math.Round(topCoordinate + element.Height, MidpointRounding.AwayFromZero);
           this.Y = null;
        }

        internal void SetLeftAndCalcualteRight(double leftCoordinate, FrameworkElement element)
        {
            this.Left = (int)Math.Round(leftCoordinate, MidpointRounding.AwayFromZero);
            this.Right = (int)Math.Round(leftCoordinate + element.Width, MidpointRounding.AwayFromZero);
            this.X = null;
        }

        /// <summary>
        /// Switches to line mode by clearing all four edges; Y keeps its value.
        /// </summary>
        internal void SetX(int? x)
        {
            this.X = x;
            this.Left = null;
            this.Right = null;
            this.Top = null;
            this.Bottom = null;
        }

        internal void SetX(double x)
        {
            this.SetX((int?)Math.Round(x, MidpointRounding.AwayFromZero));
        }

        internal void SetY(int? y)
        {
            this.Y = y;
            this.Left = null;
            this.Right = null;
            this.Top = null;
            this.Bottom = null;
        }

        internal void SetY(double y)
        {
            this.SetY((int?)Math.Round(y, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// In edge mode (no X or Y), a value matches within 2 units of any set edge, so Left 100
        /// matches 101.5. In line mode (no edges), a value matches within SnapDistance of X or Y.
        /// When both kinds are set, the result is false.
        /// </summary>
        public bool IsAdornerNeeded(double value)
        {
            if (!this.X.HasValue && !this.Y.HasValue)
            {
                return this.Left.HasValue && Math.Abs(this.Left.Value - value) < Epsilon ||
                    this.Top.HasValue && Math.Abs(this.Top.Value - value) < Epsilon ||
                    this.Right.HasValue && Math.Abs(this.Right.Value - value) < Epsilon ||
                    this.Bottom.HasValue && Math.Abs(this.Bottom.Value - value) < Epsilon;
            }

            if (!this.Top.HasValue &&
                !this.Bottom.HasValue &&
                !this.Left.HasValue &&
                !this.Right.HasValue)
            {
                return this.X.HasValue && Math.Abs(this.X.Value - value) < SnapDistance ||
                    this.Y.HasValue && Math.Abs(this.Y.Value - value) < SnapDistance;
            }

            return false;
        }

        /// <summary>
        /// Tests the inclusive range X ± SnapDistance: with X at 100, both 95 and 105 pass, while
        /// 105.1 fails. When X is null the lifted comparisons are false, so the result is false.
        /// </summary>
        public bool ToSnapOrNotToSnapX(double desired)
        {
            var movingLeft = this.X - SnapDistance;
            var movingRight = this.X + SnapDistance;
            return desired >= movingLeft && desired <= movingRight;
        }

        public bool ToSnapOrNotToSnapY(double desired)
        {
            var movingLeft = this.Y - SnapDistance;
            var movingRight = this.Y + SnapDistance;
            return desired >= movingLeft && desired <= movingRight;
        }

        /// <summary>
        /// Returns one shared instance held in the nested class's static field; the public
        /// constructor still lets other instances be created.
        /// </summary>
        public static CurrentSnapInfo Instance
        {
            get
            {
                return Nested.Singleton;
            }
        }

        private class Nested
        {
            #pragma warning disable SA1401 // Fields must be private
            internal static readonly CurrentSnapInfo Singleton = new CurrentSnapInfo();
        }

        public CurrentSnapInfo()
        {
        }

        private const int Epsilon = 2;

        public const double SnapDistance = 5.0;
    }
}
