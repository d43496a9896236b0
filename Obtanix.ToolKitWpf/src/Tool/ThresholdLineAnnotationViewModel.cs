/*
 * Presents one threshold as a line annotation on a bar chart. The line color is the threshold's
 * above color when LineColor says so; otherwise the getLineColor callback supplies it, given the
 * threshold and the line's current Value. It listens to the threshold: a color setting change
 * raises Color and requests a refresh, and a highlight change raises HighlightedLabelText. Dispose
 * runs the base disposal, then unhooks that listener and drops the callback. The two Check methods
 * forward to the threshold together with the line's Value.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using SciChart.Charting.Visuals.Annotations;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Color = System.Windows.Media.Color;
using ColorRepresentations = Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKitWpf.Tool
{
    class ThresholdLineAnnotationViewModel : BaseLineAnnotationViewModel
	{
		#region data fields
		private readonly Threshold _threshold;
		/// <summary>
		/// Used only when LineColor is not AboveColor. It is set to null on Dispose.
		/// </summary>
		private Func<Threshold, double, ColorRepresentations.SerializableColor> _getLineColor;
		#endregion

		#region ctor
        public ThresholdLineAnnotationViewModel(Threshold threshold, BarChartDescriptor barChartDescriptor, Func<Threshold, double, ColorRepresentations.SerializableColor> getLineColor, Action refreshRequested, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction )
            : base( threshold, barChartDescriptor, refreshRequested, registry, pollingGroupProvider, serviceProvider, userInteraction )
        {
            _threshold = threshold;
            _threshold.PropertyChanged += _threshold_PropertyChanged;
			_getLineColor = getLineColor;
			Initialize( );
		}

		public override void Dispose()
		{
			base.Dispose();
			_threshold.PropertyChanged -= _threshold_PropertyChanged;
			_getLineColor = null;
		}
		#endregion

		#region public properties

		public override Color Color
		{
			get
			{
				// For example, LineColor set to AboveColor with an AboveColor of ARGB (255, 200,
				// 0, 0) gives that color directly, and the callback is not called.
				if(_threshold.LineColor == Threshold.ThresholdLineColor.AboveColor)
				{
					return Color.FromArgb(_threshold.AboveColor.A, _threshold.AboveColor.R, _threshold.AboveColor.G, _threshold.AboveColor.B);
				}
				else
				{
					ColorRepresentations.SerializableColor color = _getLineColor(_threshold, Value);
					return Color.FromArgb( color.A, color.R, color.G, color.B );
				}
			}
		}

		public override string Label
		{
			get { return _threshold.Label.ToString(); }
		}

		public MatchCollection HighlightedLabelText
		{
			get
			{
				// Text matches are returned only when the highlight targets the "Label" property;
				// otherwise the result is null and nothing is highlighted.
				if(_threshold.HighlightedProperty != null && _threshold.HighlightedProperty.PropertyName == "Label")
				{
					return _threshold.HighlightedProperty.MatchingTextValues;
				}
				else
				{
					return null;
				}
			}
		}

		#endregion

		#region public methods

		/// <summary>
		/// Raises Color so that bindings run the getter again and pick up whatever the callback
		/// returns now.
		/// </summary>
		public void Refresh()
		{
			base.SignalPropertyChanged("Color");
		}

		public Obtanix.ToolKit.ColorRepresentations.SerializableColor CheckThresholdColor( double value, ref double previousThresholdValue, Obtanix.ToolKit.ColorRepresentations.SerializableColor previousThresholdColor )
		{
			// previousThresholdValue is passed on by reference, so the threshold can update the
			// caller's running value.
			return _threshold.CheckThresholdColor( value,  Value, ref previousThresholdValue, previousThresholdColor );
		}

		public Obtanix.ToolKit.ColorRepresentations.SerializableColor CheckThresholdLineColor( double value, ref double previousThresholdValue, Obtanix.ToolKit.ColorRepresentations.SerializableColor previousThresholdColor )
		{
			return _threshold.CheckThresholdLineColor( value,  Value, ref previousThresholdValue, previousThresholdColor );
		}
		#endregion

		#region private event handlers
		private void _threshold_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// Either color setting changes the Color result, so both raise Color and also ask the
			// owner to refresh.
			if(e.PropertyName == "AboveColor" || e.PropertyName == "LineColor")
			{
				SignalPropertyChanged("Color");
				SignalRefreshRequested();
			}
			if(e.PropertyName == "HighlightedProperty")
			{
				SignalPropertyChanged("HighlightedLabelText");
			}
		}
		#endregion

		#region private methods

		#endregion

		#region data types
		#endregion

    }
}
