// Stand-in for Newtonsoft.Json.Schema.JSchemaPreloadedResolver (Newtonsoft.Json.Schema is not used):
// schema texts registered under the name that other schemas reference them by.
using System;
using System.Collections.Generic;

namespace Newtonsoft.Json.Schema
{
    public class JSchemaPreloadedResolver
    {
        private readonly Dictionary<string, string> _schemas = new Dictionary<string, string>();

        public void Add(Uri uri, string schema)
        {
            _schemas[uri.OriginalString] = schema;
        }

        internal string Find(string reference)
        {
            return _schemas.TryGetValue(reference, out var schema) ? schema : null;
        }
    }
}
