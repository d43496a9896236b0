/*
 * Hosts a round gauge whose geometry is held in dependency properties and whose drawing is handed
 * to the _surface element. The constructor sets a 60-unit radius, derives the size and center from
 * it, and wires redraws to Loaded and to DataContext changes. When the data context is a
 * RoundGaugeViewModel, its GaugeChanged event also triggers Redraw. Redraw first moves itself onto
 * the dispatcher thread, then draws.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Interaction logic for RoundGaugeView.xaml
    /// </summary>
    public partial class RoundGaugeView : UserControl
    {
        /// <summary>
        /// TemplateName defaults to "gaugeTemplate" and BezelWidth to 1.0. The other properties are
        /// registered without metadata, so they start at their type defaults (0, an empty Size, the
        /// origin) until set.
        /// </summary>
        public static readonly DependencyProperty TemplateNameProperty = DependencyProperty.Register("TemplateName", typeof(string), typeof(RoundGaugeView), new PropertyMetadata("gaugeTemplate"));
        public static readonly DependencyProperty GaugeSizeProperty = DependencyProperty.Register("GaugeSize",typeof(Size),typeof(RoundGaugeView));
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(double), typeof(RoundGaugeView));
        public static readonly DependencyProperty SweepOuterRadiusProperty = DependencyProperty.Register("SweepOuterRadius", typeof(double), typeof(RoundGaugeView));
        public static readonly DependencyProperty SweepInnerRadiusProperty = DependencyProperty.Register("SweepInnerRadius", typeof(double), typeof(RoundGaugeView));
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register("Center", typeof(Point), typeof(RoundGaugeView));
        public static readonly DependencyProperty SweepStartAngleProperty = DependencyProperty.Register("SweepStartAngle", typeof(double), typeof(RoundGaugeView));
        public static readonly DependencyProperty SweepDegreesProperty = DependencyProperty.Register("SweepDegrees", typeof(double), typeof(RoundGaugeView));
        public static readonly DependencyProperty BezelWidthProperty = DependencyProperty.Register("BezelWidth", typeof(double), typeof(RoundGaugeView), new PropertyMetadata(1.0));

        public RoundGaugeView()
        {
            this.InitializeComponent();
            // Size and center are derived from Radius only here. With Radius 60 the gauge is 120
            // by 120 and centered at (60, 60), and later changes to Radius do not update either
            // value.
            this.Radius = 60;
            this.GaugeSize = new Size(this.Radius * 2, this.Radius * 2);
            this.Center = new Point(this.Radius, this.Radius);
            // The sweep starts at 45 degrees and covers 270, leaving a 90 degree gap.
            this.SweepStartAngle = 45;
            this.SweepDegrees = 270;
            this.FontFamily = new FontFamily("Segoe UI");
            // Redraw also runs on Loaded, so the gauge is drawn once it enters the visual tree
            // even if the data context never changes.
            this.DataContextChanged += this.OnDataContextChanged;
            this.Loaded += (sender, e) => this.Redraw();
        }

        private RoundGaugeViewModel _viewModel;

        /// <summary>
        /// The gauge is drawn again whenever its view model says the value, the scale or the
        /// colours changed.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler is removed from the old view model first, so a replaced model stops
            // redrawing this view and the view never subscribes twice.
            if (_viewModel != null)
            {
                _viewModel.GaugeChanged -= this.Redraw;
            }
            // A data context that is not a RoundGaugeViewModel leaves _viewModel null, and Redraw
            // then passes null to the surface.
            _viewModel = e.NewValue as RoundGaugeViewModel;
            if (_viewModel != null)
            {
                _viewModel.GaugeChanged += this.Redraw;
            }
            this.Redraw();
        }

        private void Redraw()
        {
            // When called from a thread other than the dispatcher's, the call is queued with
            // BeginInvoke and returns at once, so the draw happens later on the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new System.Action(this.Redraw));
                return;
            }
            this._surface.Draw(this, _viewModel);
        }

        public string TemplateName
        {
            get { return (string)GetValue(TemplateNameProperty); }
            set { SetValue(TemplateNameProperty, value); }
        }

        public Size GaugeSize
        {
            get { return (Size)GetValue(GaugeSizeProperty); }
            set { SetValue(GaugeSizeProperty, value); }
        }

        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        public double SweepOuterRadius
        {
            get
            {
                return (double)GetValue(SweepOuterRadiusProperty);
            }
            set
            {
                SetValue(SweepOuterRadiusProperty, value);
            }
        }

        public double SweepInnerRadius
        {
            get
            {
                return (double)GetValue(SweepInnerRadiusProperty);
            }
            set
            {
                SetValue(SweepInnerRadiusProperty, value);
            }
        }

        public Point Center
        {
            get { return (Point)GetValue(CenterProperty); }
            set { SetValue(CenterProperty, value); }
        }

        public double SweepStartAngle
        {
            get { return (double)GetValue(SweepStartAngleProperty); }
            set { SetValue(SweepStartAngleProperty, value); }
        }

        public double SweepDegrees
        {
            get { return (double)GetValue(SweepDegreesProperty); }
            set { SetValue(SweepDegreesProperty, value); }
        }

        public double BezelWidth
        {
            get { return (double)GetValue(BezelWidthProperty); }
            set { SetValue(BezelWidthProperty, value); }
        }
    }
}
