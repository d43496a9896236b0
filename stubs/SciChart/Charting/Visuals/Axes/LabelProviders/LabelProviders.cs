// Stand-in for SciChart.Charting.Visuals.Axes.LabelProviders (not served): turns axis values into tick
// labels. 009's label providers derive from NumericLabelProvider and override Init, FormatLabel and
// the tick label data contexts; the stand-in formats with the current culture and draws nothing.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    public interface ILabelProvider
    {
        void Init(IAxisCore parentAxis);

        string FormatLabel(IComparable dataValue);

        ITickLabelViewModel CreateDataContext(IComparable dataValue);

        ITickLabelViewModel UpdateDataContext(ITickLabelViewModel labelDataContext, IComparable dataValue);
    }

    public interface ITickLabelViewModel : INotifyPropertyChanged
    {
    }

    public class NumericTickLabelViewModel : ITickLabelViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Text { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>The element a tick label is shown in; 009 styles it (LayoutTransform) to rotate labels.</summary>
    public class DefaultTickLabel : ContentControl
    {
    }

    public class NumericLabelProvider : ILabelProvider
    {
        protected IAxisCore ParentAxis { get; private set; }

        public virtual void Init(IAxisCore parentAxis)
        {
            ParentAxis = parentAxis;
        }

        public virtual string FormatLabel(IComparable dataValue)
        {
            return Convert.ToString(dataValue, CultureInfo.CurrentCulture);
        }

        public virtual ITickLabelViewModel CreateDataContext(IComparable dataValue)
        {
            return new NumericTickLabelViewModel { Text = FormatLabel(dataValue) };
        }

        public virtual ITickLabelViewModel UpdateDataContext(ITickLabelViewModel labelDataContext, IComparable dataValue)
        {
            if (labelDataContext is NumericTickLabelViewModel numericLabel)
            {
                numericLabel.Text = FormatLabel(dataValue);
                return numericLabel;
            }
            return CreateDataContext(dataValue);
        }
    }
}
