/*
 * Carries one received CAN frame's identifier, payload bytes and receive time in readonly fields.
 * The byte array is stored as given, not copied.
 */
using System;

namespace Obtanix.Can
{
    public class ReceivedFrameInfo
    {
        public readonly CanIdentifier Identifier;
        public readonly byte[] Data;
        public readonly DateTime WhenReceived;

        public ReceivedFrameInfo(CanIdentifier identifier, byte[] data, DateTime whenReceived)
        {
            Identifier = identifier;
            Data = data;
            WhenReceived = whenReceived;
        }
    }
}
