namespace Obtanix.Servlink.Request.Programming
{
    /// <summary>Erases the device's application, ready for the new one (ProgramData).</summary>
    public class BeginProgramming : Request
    {
        public BeginProgramming(FinishedDelegate finished)
            : base(Directives.BeginProgramming, finished)
        {
        }
    }
}
