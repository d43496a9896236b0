// Stand-in for SciChart.Charting.Visuals.Events (not served): the arguments of a scrollbar's selected
// range change and of an axis view model's visible range change.
using System;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Events
{
    public enum SelectedRangeEventType
    {
        End
    }

    public class SelectedRangeChangedEventArgs : EventArgs
    {
        public SelectedRangeChangedEventArgs(SelectedRangeEventType eventType)
        {
            EventType = eventType;
        }

        public SelectedRangeEventType EventType { get; }
    }

    public class VisibleRangeChangedEventArgs : EventArgs
    {
        public VisibleRangeChangedEventArgs(IRange newVisibleRange)
        {
            NewVisibleRange = newVisibleRange;
        }

        public IRange NewVisibleRange { get; }
    }
}
