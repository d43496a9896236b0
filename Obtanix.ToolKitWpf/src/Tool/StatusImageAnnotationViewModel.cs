/*
 * Places a status image annotation on a bar chart according to the bar view model's ChartRotated
 * flag. The anchors, Y1 and the coordinate mode are computed from that flag each time they are
 * read. A ChartRotated change raises notifications for all four, so bindings re-read them. Dispose
 * unhooks the bar view model's PropertyChanged.
 */
using System.ComponentModel;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using System;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    class StatusImageAnnotationViewModel : BaseAnnotationViewModel, IDisposable
	{
		#region data fields
		#endregion

		#region ctor
		public StatusImageAnnotationViewModel( BarViewModel barViewModel)
		{
			BarViewModel = barViewModel;
			BarViewModel.PropertyChanged += BarViewModel_PropertyChanged;
		}

		public void Dispose()
		{
			BarViewModel.PropertyChanged -= BarViewModel_PropertyChanged;
		}

		#endregion

		#region public properties
		public BarViewModel BarViewModel
		{ get;
		}

		public VerticalAnchorPoint VerticalAnchorPoint
		{
			get
			{
				return BarViewModel.ChartRotated ? VerticalAnchorPoint.Center : VerticalAnchorPoint.Bottom;
			}
		}

		public HorizontalAnchorPoint HorizontalAnchorPoint
		{
			get
			{
				return BarViewModel.ChartRotated ? HorizontalAnchorPoint.Left : HorizontalAnchorPoint.Center;
			}
		}

		public IComparable Y1
		{
			get
			{
				// This is a relative coordinate that works together with CoordinateMode: unrotated
				// gives RelativeY with 0.99, rotated gives RelativeX with 0.01.
				return BarViewModel.ChartRotated ? 0.01 : 0.99;
			}
		}


		public AnnotationCoordinateMode CoordinateMode
		{
			get
			{
				return BarViewModel.ChartRotated ? AnnotationCoordinateMode.RelativeX : AnnotationCoordinateMode.RelativeY;
			}
		}

		public override Type ViewType
		{
			get
			{
				return typeof(StatusImageAnnotationView);
			}
		}

		#endregion

		#region private event handlers

		private void BarViewModel_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			if(e.PropertyName.Equals("ChartRotated"))
			{
				// The raised names must match the property names exactly, or the bindings will
				// keep their old values.
				OnPropertyChanged( "VerticalAnchorPoint" );
				OnPropertyChanged( "HorizontalAnchorPoint" );
				OnPropertyChanged( "Y1");
				OnPropertyChanged( "CoordinateMode");
			}
		}
		#endregion

		#region private methods

		#endregion

		#region data types
        
		#endregion       

    }
}
