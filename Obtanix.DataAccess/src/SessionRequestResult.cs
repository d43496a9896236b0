namespace Obtanix.DataAccess
{
    /// <summary>
    /// Outcome of a session request (reset, save values, lock I/O, run status). Succeeded is
    /// also spelled Success; Fail names a refused request.
    /// </summary>
    public enum SessionRequestResult
    {
        Succeeded = 0,
        Success = Succeeded,
        NotSupported = 1,
        CommunicationFailed = 2,
        Fail = 3
    }
}
