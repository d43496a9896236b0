using System;

namespace Obtanix.DataAccess
{
    public partial interface IArrayParameter
    {
        /// <summary>The values element index may take.</summary>
        IWriteConstraint GetWriteConstraint(uint index);

        /// <summary>The values element index may take, as shown to the user.</summary>
        string GetWriteConstraintString(uint index, string numberFormat, IFormatProvider formatProvider);
    }
}
