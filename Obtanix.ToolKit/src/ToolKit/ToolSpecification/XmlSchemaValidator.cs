using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.ToolSpecification
{
    /// <summary>
    /// Enables the validation of the structure of a <see cref="XmlDocument"/> against a specified schema
    /// </summary>
    public class XmlSchemaValidator
    {
        private int _schemaVersion;
        private string _schemaFilePath;
        private List<string> _validationOutput;
        private XmlSchemaFileService _xmlSchemaFileService;

        /// <summary>
        /// Constructor.
        /// <param name="schemaVersion">The version of the schema that should be used to validate the documents</param>
        /// </summary>
        public XmlSchemaValidator(int schemaVersion, XmlSchemaFileService xmlSchemaFileService)
        {
            _schemaVersion = schemaVersion;
            _xmlSchemaFileService = xmlSchemaFileService; ;
            // Resolving the path here makes construction throw when the requested schema version
            // is not installed.
            _schemaFilePath = _xmlSchemaFileService.GetSchemaFilePath(_schemaVersion);
        }

        /// <summary>
        /// Validates <see cref="XmlDocument"/> structure against a schema definition.
        /// </summary>
        /// <param name="specification">The <see cref="XmlDocument"/> tool specification that should be validated</param>
        public void Validate(XmlDocument specification)
        {
            // The list is recreated on each call so errors from an earlier document are not
            // reported again.
            _validationOutput = new List<string>();
            XmlSchemaSet schemas = new XmlSchemaSet();

            // A null namespace makes the set use the target namespace declared in the schema
            // file.
            schemas.Add(null, _schemaFilePath);
            // Reparsing the serialized XML lets the LINQ to XML validator run and name the
            // offending XObject in each message.
            XDocument document = XDocument.Parse(specification.OuterXml);
            // Passing a handler means warnings and errors are collected instead of the first one
            // throwing.
            document.Validate(schemas, ValidationEventHandler);

            if (_validationOutput.Count > 0)
            {
                // Warnings are collected as well, so any warning also fails validation.
                throw new Exception(FormatValidationMessage());
            }
        }

        /// <summary>
        /// private method generating the message to be returned if validation failed.
        /// </summary>
        /// <returns>string containing all validation messages</returns>
        private string FormatValidationMessage()
        {
            StringBuilder message = new StringBuilder();
            message.Append("Document validation against schema failed :");

            foreach (string line in _validationOutput)
            {
                message.Append(Environment.NewLine);
                message.Append(line);
            }

            return message.ToString();
        }

        /// <summary>
        /// Event Handler that receives <see cref="XmlDocument"/> validation errors.
        /// </summary>
        /// <param name="sender">Sender is the <see cref="XObject"/> that triggered the validation event</param>
        /// <param name="e">Event arguments with the validation Error Message</param>
        private void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // Severity is included because warnings and errors are gathered together.
            _validationOutput.Add(String.Format("Validation {0} occured in element {1}. Validation Message : {2} ", e.Severity, sender.ToString(), e.Message));
        }
    }
}
