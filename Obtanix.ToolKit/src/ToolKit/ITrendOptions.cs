using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// What a chart of plots over time (ChartViewModel) reads and keeps of its owner: a trend
    /// chart or a data log's options. The cursors are positions across the visible range (0 to 1);
    /// a change raises PropertyChanged with the property's name.
    /// </summary>
    public interface ITrendOptions : INotifyPropertyChanged
    {
        double Cursor1Pos { get; set; }

        double Cursor2Pos { get; set; }

        /// <summary>
        /// The time range shown.
        /// </summary>
        Range<DateTime> VisualHorizontalRange { get; set; }

        /// <summary>
        /// The time range shown when the zoom is restored.
        /// </summary>
        Range<DateTime> DefaultHorizontalRange { get; }

        /// <summary>
        /// The length of the time range shown.
        /// </summary>
        TimeSpan TimeSpan { get; set; }

        /// <summary>
        /// True while the range shown does not follow the latest samples.
        /// </summary>
        bool IsFrozen { get; set; }

        /// <summary>
        /// Milliseconds between samples.
        /// </summary>
        int SampleRate { get; }

        /// <summary>
        /// How many samples a plot keeps; null for all.
        /// </summary>
        int? MaxSampleCount { get; }

        /// <summary>
        /// The plots, in the order they are drawn.
        /// </summary>
        IList<Plot> Plots { get; }
    }
}
