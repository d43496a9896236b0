namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Receives a sample together with the id its parameter has in a data log file.
    /// </summary>
    public delegate void ParameterValueSampleIdDelegate(int parameterId, ParameterValueSample sample);
}
