namespace Obtanix.Servlink.Request.Programming
{
    /// <summary>Stops the device application's outputs (locks its I/O), as before programming.</summary>
    public class Shutdown : Request
    {
        public Shutdown(FinishedDelegate finished)
            : base(Directives.Shutdown, finished)
        {
        }
    }
}
