using System;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public partial interface IBasicParameter : IBasicOrArrayParameter
    {
        /// <summary>
        /// Writes the value through the document's write scheduler; writeFinished (may be null)
        /// tells whether the device took it.
        /// </summary>
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock);

        /// <summary>The value formatted with a numeric format string; the text itself for non-numeric values.</summary>
        string ValueAsString(string format, IFormatProvider formatProvider);

        IWriteConstraint WriteConstraint { get; }
    }
}
