using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Describes one array of a lookup table (an index array or the output array) to the
    /// ArrayDataViewModel that shows it. Every setting is read from the table's view model through
    /// a delegate, so it always gives the current value; the owner calls the *Changed methods
    /// when a setting changes, which raises PropertyChanged for the array's view model.
    /// </summary>
    public class ArrayGridDescriptor : INotifyPropertyChanged, IDisposable
    {
        private readonly Func<ParameterName> _parameterName;
        private readonly Func<NumberFormat> _numberFormat;
        private readonly Func<bool> _updateContinuously;
        private readonly Func<Priority> _updatePriority;
        private readonly Func<DeviceName> _deviceName;
        private readonly Func<SidHelpInformationDescriptor> _helpInformation;

        /// <param name="arraySize">Number of elements shown; -1 when the grid takes its size from the parameter.</param>
        public ArrayGridDescriptor(Func<ParameterName> parameterName, Func<NumberFormat> numberFormat, Func<bool> updateContinuously,
            Func<Priority> updatePriority, Func<DeviceName> deviceName, Func<SidHelpInformationDescriptor> helpInformation, int arraySize)
        {
            _parameterName = parameterName;
            _numberFormat = numberFormat;
            _updateContinuously = updateContinuously;
            _updatePriority = updatePriority;
            _deviceName = deviceName;
            _helpInformation = helpInformation;
            ArraySize = arraySize;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Null until the table that holds the array is known.</summary>
        public ParameterName ParameterName => _parameterName();

        public DeviceName DeviceName => _deviceName();

        public NumberFormat NumberFormat => _numberFormat();

        public bool UpdateContinuously => _updateContinuously();

        public Priority UpdatePriority => _updatePriority();

        public SidHelpInformationDescriptor HelpInformation => _helpInformation();

        public int ArraySize { get; }

        public void UpdateContinuouslyChanged()
        {
            SignalPropertyChanged(nameof(UpdateContinuously));
        }

        public void UpdatePriorityChanged()
        {
            SignalPropertyChanged(nameof(UpdatePriority));
        }

        public void NumberFormatChanged()
        {
            SignalPropertyChanged(nameof(NumberFormat));
        }

        /// <summary>Drops the listeners; the view models of the array are disposed by their owner.</summary>
        public void Dispose()
        {
            PropertyChanged = null;
        }

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
