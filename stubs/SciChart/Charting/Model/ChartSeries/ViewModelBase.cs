// Stand-in for the view-model base of SciChart.Charting.Model.ChartSeries (not served): raises
// PropertyChanged for the chart view models 009 derives from.
using System.Collections.Generic;
using System.ComponentModel;

namespace SciChart.Charting.Model.ChartSeries
{
    public abstract class ChartViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private protected void SetField<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }
    }
}
