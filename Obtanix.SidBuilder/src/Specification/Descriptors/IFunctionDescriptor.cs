/*
 * Common contract for the current and legacy function descriptors: a name, an invoke parameter,
 * validation into user messages, a name check against the invoke parameter, and XML writing.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.SidWriter;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
    internal interface IFunctionDescriptor
    {
        ParameterName Name { get; set; }
        SpecItemDescriptor InvokeParameterDescriptor { get; set; }

        void Validate(IUserMessages messages);
        bool UsingInvokeParameter(string parameterName);
        void Write(System.Xml.XmlTextWriter fileWriter, SidFileWriter sidFileWriter);
    }
}
