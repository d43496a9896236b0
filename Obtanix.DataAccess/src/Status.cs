/*
 * Pairs a session state with an integer detail and gives value equality, hashing and display text;
 * each Is property tests one state. The alias names share numbers with their long names, so
 * Identifying and IdentifyingDevice compare equal and print the same.
 */
using System;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A session's connection state, with an optional detail number (for example the attempt
    /// count of a reconnect). Equal when state and detail are equal. The state names cover the
    /// spellings the protocols use: IdentifyingDevice and Identifying, SearchingForInterfaceDescription
    /// and Searching, Initial and Connecting.
    /// </summary>
    public sealed partial class Status : IEquatable<Status>
    {
        /// <summary>
        /// Members without explicit values count up from zero; an alias takes the number of the
        /// member before it without advancing the count, so Connected follows
        /// SearchingForInterfaceDescription.
        /// </summary>
        public enum SessionStatus
        {
            Initial,
            Connecting,
            IdentifyingDevice,
            Identifying = IdentifyingDevice,
            SearchingForInterfaceDescription,
            Searching = SearchingForInterfaceDescription,
            Connected,
            Reconnecting,
            Disposed
        }

        /// <summary>
        /// The detail defaults to zero, which ToString treats as having no count.
        /// </summary>
        public Status(SessionStatus sessionStatus)
            : this(sessionStatus, 0)
        {
        }

        public Status(SessionStatus sessionStatus, int detail)
        {
            Value = sessionStatus;
            Detail = detail;
        }

        public SessionStatus Value { get; }

        public int Detail { get; }

        public bool IsConnectedStatus => Value == SessionStatus.Connected;

        public bool IsDisposedStatus => Value == SessionStatus.Disposed;

        public bool IsReconnectingStatus => Value == SessionStatus.Reconnecting;

        public bool Equals(Status other)
        {
            return other != null && other.Value == Value && other.Detail == Detail;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Status);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 spreads the state before the detail is mixed in; for example
            // Reconnecting (5) with detail 2 gives 1985 ^ 2 = 1987.
            return ((int)Value * 397) ^ Detail;
        }

        public override string ToString()
        {
            // Initial shares the Connecting text; Disposed and any number outside the enum fall to
            // the default and print as Disconnected.
            switch (Value)
            {
                case SessionStatus.Initial:
                case SessionStatus.Connecting:
                    return "Connecting";
                case SessionStatus.IdentifyingDevice:
                    return "Identifying device";
                case SessionStatus.SearchingForInterfaceDescription:
                    return "Searching for interface description";
                case SessionStatus.Connected:
                    return "Connected";
                case SessionStatus.Reconnecting:
                    // Example: detail 3 prints "Reconnecting (3)"; zero or a negative detail
                    // prints the bare word.
                    return Detail > 0 ? "Reconnecting (" + Detail + ")" : "Reconnecting";
                default:
                    return "Disconnected";
            }
        }
    }
}
