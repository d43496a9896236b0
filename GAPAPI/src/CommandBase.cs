using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace GAPAPI
{
    /// <summary>
    /// A command of the GAP API. The same object travels both ways: the client sends it with its
    /// arguments, the GAP application fills in Result (and the command's value) and sends it back
    /// with the same Id. On the pipe it is one UTF-8 line: the command's type name, a space and
    /// the command's public fields as JSON, for example
    /// GetBlockNameCommand {"Id":3,"Result":{"Details":null,"ResultCode":0},"FullFieldName":"A01.X.OUT","Value":null}
    /// </summary>
    public abstract class CommandBase
    {
        /// <summary>
        /// Chosen by the client; a reply carries the Id of its request, because replies may come
        /// back in another order than the commands were sent.
        /// </summary>
        public int Id;
        public Result Result;

        public void Send(StreamWriter streamWriter)
        {
            var line = GetType().Name + " " + ToJson();
            // Replies are sent from several threads at once, so a line is written and flushed as
            // a whole.
            lock (streamWriter)
            {
                streamWriter.WriteLine(line);
                streamWriter.Flush();
            }
        }

        private string ToJson()
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(GetType()).WriteObject(stream, this);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
