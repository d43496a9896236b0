/*
 * JSON text reader that removes the reader's nesting depth limit by setting MaxDepth to null.
 */
using Newtonsoft.Json;
using System.IO;

namespace Obtanix.DataSerialization
{
    public class ToolKitJsonTextReader : JsonTextReader
    {
        public ToolKitJsonTextReader(TextReader reader) : base(reader)
        {
            this.MaxDepth = null;
        }
    }
}
