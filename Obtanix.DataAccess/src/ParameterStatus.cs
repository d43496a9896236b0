using System;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// State of a parameter as shown by a control. Flags, so that a control showing several
    /// parameters can combine them. Each name is one flag; names that mean the same thing share
    /// it: a connected parameter with nothing wrong is OK (also spelt Ok, Okay, Valid).
    /// </summary>
    [Flags]
    public enum ParameterStatus
    {
        None = 1 << 0,
        Disconnected = 1 << 1,
        Connected = 1 << 2,
        OK = Connected,
        Ok = OK,
        Okay = OK,
        Valid = OK,
        Unavailable = 1 << 3,
        NotAvailable = Unavailable,
        ValueUnavailable = 1 << 4,
        Missing = 1 << 5,
        MissingParameter = Missing,
        MissingValue = 1 << 6,
        Unvalued = 1 << 7,
        Invalid = 1 << 8,
        ReadRestricted = 1 << 9,
        WriteRestricted = 1 << 10,
        NotAuthorized = 1 << 11,
        NoAuthorization = NotAuthorized,
        WriteAuthorized = 1 << 12,
        SecurityHigher = 1 << 13,
        NotCompatible = 1 << 14,
        SidMissing = 1 << 15,
        SidMismatch = 1 << 16,
        NotConfigured = 1 << 17,
        CommunicationError = 1 << 18,
        CommunicationFailure = CommunicationError,
        Timeout = 1 << 19,
        BadData = 1 << 20,
        BufferError = 1 << 21,
        ConflictError = 1 << 22,
        DownloadError = 1 << 23,
        UploadError = 1 << 24,
        PermanentError = 1 << 25,
        ParameterLocked = 1 << 26,
        ArgumentInvalid = 1 << 27
    }
}
