/*
 * Holds a number format the user is picking as two separate parts, its kind and its digit count,
 * and builds a NumberFormat from both each time Precision is read. Setting either part raises a
 * change notice for that part and for Precision, so views bound to the whole format refresh too.
 * NumberFormatTypes offers every value of the enum for the user to choose from.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// The number format the user picks for the values the settings editors show: its kind
    /// (standard, fixed, scientific, automatic) and its number of digits.
    /// </summary>
    public class PrecisionViewModel : INotifyPropertyChanged
    {
        private NumberFormat.NumberFormats _numberFormatType;
        private uint _digits;

        /// <summary>
        /// Only reads the two parts of the given format; edits made here never write back to it.
        /// </summary>
        public PrecisionViewModel(NumberFormat precision)
        {
            _numberFormatType = precision.NumberFormatType;
            _digits = precision.Precision;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<NumberFormat.NumberFormats> NumberFormatTypes { get; } =
            Enum.GetValues(typeof(NumberFormat.NumberFormats)).Cast<NumberFormat.NumberFormats>().ToList();

        public NumberFormat.NumberFormats NumberFormatType
        {
            get { return _numberFormatType; }
            set
            {
                // Notices are raised on every set, even when the value is unchanged.
                _numberFormatType = value;
                SignalPropertyChanged(nameof(NumberFormatType));
                // Precision is derived from both parts, so it gets its own notice whenever either
                // part changes.
                SignalPropertyChanged(nameof(Precision));
            }
        }

        public uint Digits
        {
            get { return _digits; }
            set
            {
                _digits = value;
                SignalPropertyChanged(nameof(Digits));
                SignalPropertyChanged(nameof(Precision));
            }
        }

        /// <summary>
        /// The number format picked.
        /// </summary>
        public NumberFormat Precision => new NumberFormat(_numberFormatType, _digits);

        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
