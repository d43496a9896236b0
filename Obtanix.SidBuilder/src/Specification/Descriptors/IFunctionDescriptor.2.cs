using System;
using System.Xml;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.SidWriter;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
	/// <summary>
	///		Interface for function descriptors.
	/// </summary>
	internal interface IFunctionDescriptor
	{
		/// <summary>
		/// Spec item whose parameter invokes the function; settable so an editor can assign a new
		/// choice.
		/// </summary>
		SpecItemDescriptor InvokeParameterDescriptor { get;set; }
		

		/// <summary>
		/// Then name of the parameter that this function uses to invoke the function.
		/// </summary>
		ParameterName Name {get; set;}

		void Validate(IUserMessages messages);

		/// <summary>
		/// Indicates if this function uses the given parameter
		/// </summary>
		/// <param name="parameterName">The fully delimited name of the parameter to consider.</param>
		/// <returns>True if the <see cref="IFunctionDescriptor"/> uses the given parameter.</returns>
		bool UsingInvokeParameter(String parameterName);

		/// <summary>
		/// Writes this function to the given XML writer together with the SID file writer.
		/// </summary>
		void Write(XmlTextWriter fileWriter, SidFileWriter sidFileWriter);
	}
}
