using System;
using System.ComponentModel;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A visible column of an event status control: its header, alignment and width (in pixels;
    /// EventStatusColumn.AutoSizeWidthValue for a column as wide as its text), kept in its column
    /// descriptor.
    /// </summary>
    public class EventStatusColumnViewModel : INotifyPropertyChanged, IDisposable
    {
        public EventStatusColumnViewModel(EventStatusColumn column)
        {
            Column = column;
            Column.PropertyChanged += ColumnPropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public EventStatusColumn Column { get; }

        public LocalizedString HeaderText => Column.HeaderText;

        /// <summary>
        /// Numbers and times read best aligned to the right.
        /// </summary>
        public bool IsRightAligned => Column.IsNumeric;

        public int Width
        {
            get { return Column.Width; }
            set { Column.Width = value; }
        }

        public void Dispose()
        {
            Column.PropertyChanged -= ColumnPropertyChanged;
        }

        private void ColumnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.PropertyName));
        }
    }
}
