/*
 * Sends an account name and then a password, both as strings, and reads the granted level from one
 * unsigned byte of the reply.
 */
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    /// <summary>Logs in to a device account; the device answers with the security level it grants.</summary>
    public class LogIn : Request
    {
        /// <summary>
        /// The password is kept only for writing the arguments and is not exposed as a property.
        /// </summary>
        private readonly string _password;

        public LogIn(string accountName, string password, FinishedDelegate finished)
            : base(Directives.LogIn, finished)
        {
            AccountName = accountName;
            _password = password;
        }

        public string AccountName { get; }

        /// <summary>
        /// Read from one byte, so the level lies between 0 and 255; it stays 0 until a reply is
        /// read.
        /// </summary>
        public int Level { get; private set; }

        protected override void WriteArguments(DataStream dataStream)
        {
            dataStream.WriteString(AccountName);
            dataStream.WriteString(_password);
        }

        protected override void ReadReplyArguments(DataStream dataStream)
        {
            Level = dataStream.ReadUInt8();
        }
    }
}
