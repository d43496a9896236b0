using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// The parameter document of a search made without one: it knows no parameter and holds no
    /// value, so nothing is found through it.
    /// </summary>
    internal class NullParameterDocument : ISearchableParameterDocument
    {
        public IParameterDescriptor Descriptor(ToolParameterName toolParameterName) => null;

        public ParameterDescriptor ParameterDescriptor(ToolParameterName toolParameterName) => null;

        public LookupTableDescriptor LookupTableDescriptor(ToolParameterName toolParameterName) => null;

        public ParameterDescriptor ArrayDescriptor(ToolParameterName toolParameterName) => null;

        public EventStatusDescriptor EventStatusDescriptor(ToolParameterName toolParameterName) => null;

        public IFunctionDescriptor FunctionDescriptor(ToolParameterName toolParameterName) => null;

        public LogicManagerDescriptor LogicManagerDescriptor(ToolParameterName toolParameterName) => null;

        public string[] SearchValue(Regex regex, ParameterName parameterName) => new string[0];
    }
}
