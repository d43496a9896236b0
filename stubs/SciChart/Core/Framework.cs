// Stand-in for SciChart.Core.Framework (not served): a surface or camera that can hold back its redraws
// while several values change (009 wraps range changes in "using (SuspendUpdates())").
using System;

namespace SciChart.Core.Framework
{
    public interface ISuspendable
    {
        IUpdateSuspender SuspendUpdates();
    }

    public interface IUpdateSuspender : IDisposable
    {
    }

    /// <summary>What SuspendUpdates returns: the stand-ins draw nothing, so there is no redraw to hold back or resume.</summary>
    internal sealed class NoRedrawSuspender : IUpdateSuspender
    {
        public void Dispose()
        {
        }
    }
}
