using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace Obtanix.ToolKitWpf.ToolDesigner.Adorners
{
    /// <summary>
    /// Ui Automation Peer for AlignmentAdorner.
    /// </summary>
    internal class AlignmentAdornerAutomationPeer : FrameworkElementAutomationPeer
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AlignmentAdornerAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The AlignmentAdorner instance for this automation peer.</param>
        public AlignmentAdornerAutomationPeer(AlignmentAdorner owner,
			                                  Point otherElementLocation,
			                                  Point selectedElementLocation,
			                                  double thickness)
            : base(owner)
        {
            _otherElementLocation = otherElementLocation;
            _selectedElementLocation = selectedElementLocation;
            _thickness = thickness;
            // Every instance shares the same automation id, so tests tell guide lines apart by
            // their bounding rectangles.
            AutomationProperties.SetAutomationId(owner, AutomationId);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Return the bounding rectangle for this instance of the AlignmentAdorner.
        /// </summary>
        /// <returns>The bounding rectangle for this instance of the AlignmentAdorner.</returns>
        protected override Rect GetBoundingRectangleCore()
        {
            // Rect built from two points is normalized, so the endpoint order does not matter.
            Rect boundingRectangle = new Rect(_otherElementLocation, _selectedElementLocation);
            // An alignment line is horizontal or vertical, so one dimension is zero; inflating
            // only that one by the thickness gives automation a non-empty target. For example
            // (10,5)-(90,5) with thickness 1 becomes X 10..90, Y 4..6.
            boundingRectangle.Inflate((boundingRectangle.Width == 0 ? _thickness : 0),
				                      (boundingRectangle.Height == 0 ? _thickness : 0));
            return boundingRectangle;
        }

        #endregion

        #region Private Constants

        private const string AutomationId = "AlignmentAdorner";

        #endregion

        #region Private Data

        private readonly Point _otherElementLocation;
        private readonly Point _selectedElementLocation;
        private readonly double _thickness;

        #endregion
    }
}
