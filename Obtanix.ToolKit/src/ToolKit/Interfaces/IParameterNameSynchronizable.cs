using System.Collections.Generic;

namespace Obtanix.ToolKit.Interfaces
{
    /// <summary>
    /// A container whose children keep their parameter names in step through synchronizers.
    /// </summary>
    public interface IParameterNameSynchronizable
    {
        IList<IParameterNameSynchronizer> ParameterNameSynchronizers { get; }
    }
}
