using System.Collections.Generic;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The parameters of one session polled at one priority. UpdateParameters reads them all and
    /// the group's updated callback runs when the last read has ended.
    /// </summary>
    public partial interface IUpdateGroup
    {
        int Priority { get; }

        List<IUpdateValue> Parameters { get; }

        bool IsEmpty { get; }

        bool IsUpdating { get; }

        void Add(IUpdateValue parameter, object user);

        void Remove(IUpdateValue parameter, object user);

        void Clear();

        void UpdateParameters();

        /// <summary>Forgets the reads of the current round (their replies are lost with the link).</summary>
        void AbortUpdate();
    }
}
