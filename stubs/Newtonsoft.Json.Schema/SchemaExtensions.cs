// Stand-in for Newtonsoft.Json.Schema.SchemaExtensions (Newtonsoft.Json.Schema is not used):
// validation of a JSON value, done by NJsonSchema.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Schema
{
    public static class SchemaExtensions
    {
        public static bool IsValid(this JToken source, JSchema schema, out IList<ValidationError> errorMessages)
        {
            errorMessages = ValidationError.Create(schema.Schema.Validate(source));
            return errorMessages.Count == 0;
        }
    }
}
