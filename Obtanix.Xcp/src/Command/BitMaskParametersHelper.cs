/*
 * Gives each XCP bitmask parameter enum a typed HasFlag helper that tests whether every bit set in
 * the query is also set in the item. All overloads share one body and differ only in their enum
 * type. Each overload works only on its own enum, so masks of different parameter kinds cannot be
 * mixed in one test.
 */
namespace Obtanix.Xcp.Command
{
    /// <summary>
    /// Extension methods that provide end user simplicity when
    /// using XCP bitmask parameters.
    /// </summary>
    public static class BitMaskParametersHelper
    {
        /// <summary>
        /// Masks the item with the query and compares the result to the query, so the test passes
        /// only when all query bits are present. With item 0b0101, query 0b0100 masks to 0b0100 and
        /// passes, while query 0b0110 also masks to 0b0100 and fails.
        /// </summary>
        public static bool HasFlag(this Resource item, Resource query)
        {
            // A zero query masks to zero and so always passes, whatever the item holds.
            return (item & query) == query;
        }
        public static bool HasFlag(this CommModeBasic item, CommModeBasic query)
        {
            return (item & query) == query;
        }
        public static bool HasFlag(this CommModeOptional item, CommModeOptional query)
        {
            return (item & query) == query;
        }
        public static bool HasFlag(this CommModePgm item, CommModePgm query)
        {
            return (item & query) == query;
        }
        public static bool HasFlag(this CurrentResourceProtection item, CurrentResourceProtection query)
        {
            return (item & query) == query;
        }
        public static bool HasFlag(this SetRequestMode item, SetRequestMode query)
        {
            return (item & query) == query;
        }
        public static bool HasFlag(this CurrentSessionStatus item, CurrentSessionStatus query)
        {
            return (item & query) == query;
        }
        public static bool HasFlag(this DaqKeyByte item, DaqKeyByte query)
        {
            return (item & query) == query;
        }
        public static bool HasFlag(this DaqProperties item, DaqProperties query)
        {
            return (item & query) == query;
        }
        public static bool HasFlag(this SetDaqListModeMode item, SetDaqListModeMode query)
        {
            return (item & query) == query;
        }
        public static bool HasFlag(this GetDaqListCurrentMode item, GetDaqListCurrentMode query)
        {
            return (item & query) == query;
        }
        public static bool HasFlag(this DaqListProperties item, DaqListProperties query)
        {
            return (item & query) == query;
        }
        public static bool HasFlag(this DaqEventProperties item, DaqEventProperties query)
        {
            return (item & query) == query;
        }
        public static bool HasFlag(this TimestampMode item, TimestampMode query)
        {
            return (item & query) == query;
        }
        public static bool HasFlag(this PagProperties item, PagProperties query)
        {
            return (item & query) == query;
        }
        public static bool HasFlag(this SetSegmentModeMode item, SetSegmentModeMode query)
        {
            return (item & query) == query;
        }
        public static bool HasFlag(this GetSegmentCurrentMode item, GetSegmentCurrentMode query)
        {
            return (item & query) == query;
        }
        public static bool HasFlag(this PageProperties item, PageProperties query)
        {
            return (item & query) == query;
        }
        public static bool HasFlag(this SetCalPageMode item, SetCalPageMode query)
        {
            return (item & query) == query;
        }
        /// <summary>
        /// Same mask-and-compare test as the other overloads. A new bitmask enum needs its own
        /// overload written this way, because each body uses that enum's own &amp; operator.
        /// </summary>
        public static bool HasFlag(this PgmProperties item, PgmProperties query)
        {
            return (item & query) == query;
        }
    }
}
