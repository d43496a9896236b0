using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public partial interface IArrayParameter : IBasicOrArrayParameter
    {
        uint Size { get; }

        /// <summary>Null while that element is unvalued.</summary>
        TextValue GetElementValue(uint index);

        bool IsMultiParameterArray { get; }

        bool CanWriteAtomically { get; }

        /// <summary>Each element formatted like a basic value (numbers in the format); empty while unvalued.</summary>
        string[] FormattedValues(string numberFormat, System.IFormatProvider formatProvider);

        void WriteValues(uint beginIndex, TextValue[] values, WriteFinishedDelegate writeFinished, object writeLock);
    }
}
