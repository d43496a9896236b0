/*
 * Builds a request that sends a value's name as a string and reads the reply's handle, a 32-bit
 * unsigned integer, into ValueHandle.
 */
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    /// <summary>Looks up the handle of a value by its name (for example "__SID").</summary>
    public class GetValueHandle : Request
    {
        public GetValueHandle(string name, FinishedDelegate finished)
            : base(Directives.GetValueHandle, finished)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Stays zero until a reply's arguments are read.
        /// </summary>
        public uint ValueHandle { get; private set; }

        protected override void WriteArguments(DataStream dataStream)
        {
            dataStream.WriteString(Name);
        }

        protected override void ReadReplyArguments(DataStream dataStream)
        {
            ValueHandle = dataStream.ReadUInt32();
        }
    }
}
