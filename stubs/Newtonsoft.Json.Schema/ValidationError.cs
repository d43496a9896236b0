// Stand-in for Newtonsoft.Json.Schema.ValidationError (Newtonsoft.Json.Schema is not used): one
// validation error found by NJsonSchema, with the errors of the sub-schemas that caused it.
using System.Collections.Generic;
using System.Linq;

namespace Newtonsoft.Json.Schema
{
    public class ValidationError
    {
        internal ValidationError(NJsonSchema.Validation.ValidationError error)
        {
            Message = error.Property == null ? error.Kind.ToString() : $"{error.Kind}: {error.Property}";
            Path = (error.Path ?? string.Empty).TrimStart('#').TrimStart('/');
            LineNumber = error.LineNumber;
            LinePosition = error.LinePosition;
            ChildErrors = error is NJsonSchema.Validation.ChildSchemaValidationError childError
                ? Create(childError.Errors.SelectMany(e => e.Value))
                : new List<ValidationError>();
        }

        public string Message { get; }

        /// <summary>
        /// The path of the JSON value at fault, such as "Items[0].Name".
        /// </summary>
        public string Path { get; }

        public int LineNumber { get; }

        public int LinePosition { get; }

        public IList<ValidationError> ChildErrors { get; }

        internal static IList<ValidationError> Create(IEnumerable<NJsonSchema.Validation.ValidationError> errors)
        {
            return errors.Select(e => new ValidationError(e)).ToList();
        }
    }
}
