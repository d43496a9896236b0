using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// A parameter held in a data log: its name, its descriptor (when known), and how it is shown.
    /// </summary>
    public interface IDataLogParameterDescriptor
    {
        ToolParameterName Name { get; }

        ParameterDescriptor Descriptor { get; }

        string Label { get; }

        string Units { get; }
    }
}
