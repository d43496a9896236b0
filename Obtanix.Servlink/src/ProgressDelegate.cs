namespace Obtanix.Servlink
{
    /// <summary>Reports that count of total bytes are done; a handler may answer true to ask for a stop.</summary>
    public delegate bool ProgressDelegate(uint total, int count);
}
