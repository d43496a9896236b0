using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A named value of a device or a settings file: basic, array, lookup table, logic manager,
    /// structure.
    /// </summary>
    public partial interface IParameter : IUpdateValue
    {
        ParameterName Name { get; }

        bool IsHidden { get; }

        bool IsValued { get; }

        bool IsReadRestricted { get; }

        bool IsWriteRestricted { get; }

        bool IsWriting { get; }

        /// <summary>True when the value differs from the descriptor's initial value.</summary>
        bool IsDifferentFromInitialValue { get; }

        /// <summary>Raised when the value is changed by a write (not by a read).</summary>
        event Action Changed;

        bool HasChanges { get; }

        void ClearChanges();

        void BeUnvalued();

        void AbortWriteRequest();

        bool HasSameValueAs(IParameter other);

        /// <summary>The value texts that match the expression (for search).</summary>
        string[] GetMatchingValues(Regex regex);

        void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo);
    }
}
