using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    public partial class RotateThumb : Thumb
    {

        /// <summary>
        /// Size of the rotate handle in device-independent units.
        /// </summary>
        public const double ThumbHeight = 20;
        public const double ThumbWidth = 14;

        /// <summary>
        /// Indicates the initial render transform angle of the adorned element
        /// </summary>
        private double          _initialAngle;

        /// <summary>
        /// The RotateTransform of the adorned element
        /// </summary>
        private RotateTransform _rotateTransform;

        /// <summary>
        /// The start vector
        /// </summary>
        private Vector          _startVector;

        /// <summary>
        /// The center point of the adorned element
        /// </summary>
        private Point           _centerPoint;

        private FrameworkElement _adornedElement;
        private UIElement _parentElement;

        /// <summary>
        /// The parent is captured once here, so an element without a UIElement parent never
        /// rotates; all drag handlers return early in that case.
        /// </summary>
        public RotateThumb(FrameworkElement adornedElement)
        {
            InitializeComponent();

            _adornedElement = adornedElement;
            _parentElement = adornedElement.Parent as UIElement;
            
            DragDelta       += (RotateThumb_DragDelta);
            DragStarted     += (RotateThumb_DragStarted);
            DragCompleted   += (RotateThumb_DragCompleted);
        }
        private void RotateThumb_DragStarted(
            object                     sender,
            DragStartedEventArgs    e)
        {
            if(_parentElement == null)
            {
                return;
            }
            // Pivot is the render transform origin scaled by ActualWidth and ActualHeight, mapped into parent
            // coordinates so it matches Mouse.GetPosition below. The measured size also covers
            // auto-sized elements.
            _centerPoint = _adornedElement.TranslatePoint
                (
                    new Point
                    (
                        _adornedElement.ActualWidth * 
                        _adornedElement.RenderTransformOrigin.X,
                        _adornedElement.ActualHeight * 
                        _adornedElement.RenderTransformOrigin.Y
                    ),
                    _parentElement
                );

            Point startPoint = Mouse.GetPosition(_parentElement);
            _startVector = Point.Subtract(startPoint, _centerPoint);

            _rotateTransform = 
                _adornedElement.RenderTransform as RotateTransform;

            // Any non-rotate render transform is replaced, so DragDelta can always read a
            // RotateTransform.
            if (_rotateTransform == null)
            {
                _adornedElement.RenderTransform = 
                    new RotateTransform(0);

                _initialAngle = 0;
            }
            else
            {
                _initialAngle = _rotateTransform.Angle;
            }
        }
        private void RotateThumb_DragDelta(
            object                  sender,
            DragDeltaEventArgs  e)
        {
            if(_parentElement == null)
            {
                return;
            }

            Point currentPoint = Mouse.GetPosition(_parentElement);
            var deltaVector = Point.Subtract(currentPoint, _centerPoint);

            // Signed angle in degrees from the drag start, in the range -180 to 180, measured
            // about the pivot.
            double angle = Vector.AngleBetween
            (
                _startVector,
                deltaVector
            );

            var rotateTransform = 
                _adornedElement.RenderTransform as RotateTransform;

            // Rounding to whole degrees gives integer angles; for example a start of 350 plus 15.4
            // gives 365, wrapped to 5.
            double newAngle = 
                _initialAngle + Math.Round(angle, 0);

            // A single wrap keeps the result within 0 to 360, since the initial angle plus at most
            // 180 never crosses twice.
            if(newAngle > 360)
            {
                newAngle = newAngle - 360;
            }
            else if(newAngle < 0)
            {
                newAngle = 360 + newAngle;
            }
            
            // Reports the old angle minus the new one rather than the new angle, so a listener
            // must subtract it to apply the rotation. This handler never sets the transform
            // itself.
            RotationChanged?.Invoke(rotateTransform.Angle - newAngle);
        }
        private void RotateThumb_DragCompleted(
            object                  sender,
            DragCompletedEventArgs  e)
        {
            RotationCompleted?.Invoke();
        }


        /// <summary>
        /// An event that is fired when the rotation occurs
        /// </summary>
        public event Action<double> RotationChanged;

        /// <summary>
        /// An event that is fired when the rotation operation has completed
        /// </summary>
        public event Action RotationCompleted;
    }
}
