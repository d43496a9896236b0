using System;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Walks one parameter's samples in time order.
    /// </summary>
    public interface IParameterValueSampleEnumerator : IDisposable
    {
        ParameterValueSample Current { get; }

        bool MoveNext();

        void Reset();
    }
}
