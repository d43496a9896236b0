/*
 * Holds one array parameter's elements for a session, with per-element reads, read and write
 * restriction flags, a change flag and event, and writes that start at an index and carry a
 * priority and an optional lock object.
 */
using System;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    /// <summary>Holds the elements of one array parameter and reads and writes them in its session's protocol.</summary>
    public partial interface IArrayParameterValueCache : IUpdateValue
    {
        /// <summary>
        /// The new modifier hides the Session inherited through IUpdateValue, so that this
        /// declaration can add a setter.
        /// </summary>
        new ISession Session { get; set; }

        TextValue TextValue { get; }

        TextValue GetElementValue(uint index);

        bool IsValued { get; }

        bool IsReadRestricted { get; }

        bool IsWriteRestricted { get; }

        bool IsWriting { get; }

        bool IsMultiParameterArray { get; }

        bool CanWriteAtomically { get; }

        bool HasChanges { get; }

        event Action Changed;

        void ClearChanges();

        void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);

        void AbortWriteRequest();

        void BeUnvalued();
    }
}
