// The VxService requests and their replies. The device's request formats are not recorded
// anywhere else; this file defines them, and the stand-in stubs/VxServiceServer answers the same
// definition:
//
//   Link      TCP, port 667 (Tcp.ApplicationProtocolFactory.DefaultPortNumber). Requests and
//             replies are lines of ASCII text, each ended by LF (a CR before the LF is ignored).
//   Request   <WORD> [<argument> ...]  - arguments separated by single spaces. Names,
//             passwords and values are percent-encoded (Uri.EscapeDataString), data is Base64.
//   Reply     "OK" [<argument> ...]    - the request was carried out;
//             "ERROR" <message>        - the device refused it (the message is plain text).
//             Any other line is a protocol error, which ends the link. The device answers
//             every request, in order; the client has one request in flight (Tcp.Connection).
//   Requests  LOGIN <name> <password>         -> OK                 (the first request;
//                                                                     others before it: ERROR)
//             GETCONTROLINFO <info type>      -> OK <value>         (info type: a name of
//                                                                     GetControlInfo.InfoType)
//             LOADBEGIN <length>              -> OK                 (starts receiving an update
//                                                                     of that many bytes)
//             LOADDATA <offset> <base64>      -> OK <bytes received> (offset: the bytes received
//                                                                     so far)
//             LOADEND <sha-256 hex>           -> OK                 (all bytes received and the
//                                                                     digest matches: installed)
//             CHANGEPASSWORD <password>       -> OK                 (the logged-in account's
//                                                                     password becomes the new one)
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Obtanix.VxService.Commands
{
    /// <summary>
    /// One request and its reply. The connection writes it (Send) and hands it the reply line
    /// (AcceptReply). An OK or ERROR reply raises Finished and then the owner's callback, with
    /// DidSucceed telling which; a reply that does not fit the grammar raises Failed instead.
    /// </summary>
    public abstract class Command
    {
        private readonly Action<Command> _finished;
        private DateTime? _sentAt;
        private bool _isReplied;

        protected Command(Action<Command> finished)
        {
            _finished = finished;
            Timeout = TimeSpan.FromSeconds(3);
        }

        public event Action<Command> Finished;

        public event Action<Command, string> Failed;

        public bool IsAborted { get; private set; }

        public bool DidSucceed { get; private set; }

        /// <summary>The device's message when it refused the request.</summary>
        public string Error { get; private set; }

        /// <summary>How long after sending the reply may take.</summary>
        public TimeSpan Timeout { get; protected set; }

        public bool IsTimedout
        {
            get { return _sentAt.HasValue && !_isReplied && DateTime.UtcNow - _sentAt.Value > Timeout; }
        }

        /// <summary>The owner's callback is not called for an aborted command.</summary>
        public void Abort()
        {
            IsAborted = true;
        }

        public void Send(Stream output)
        {
            var line = Encoding.ASCII.GetBytes(Request + "\n");
            _sentAt = DateTime.UtcNow;
            output.Write(line, 0, line.Length);
            output.Flush();
        }

        /// <summary>Replies are single lines, so isMoreDataAvailable does not change how one is read.</summary>
        public void AcceptReply(string reply, bool isMoreDataAvailable)
        {
            _isReplied = true;
            var words = reply.Split(' ');
            if (words[0] == "ERROR")
            {
                Error = reply.Length > 6 ? reply.Substring(6) : "Refused";
            }
            else if (words[0] != "OK" || !AcceptArguments(Arguments(words)))
            {
                Failed?.Invoke(this, GetType().Name + ": unexpected reply \"" + reply + "\"");
                return;
            }
            DidSucceed = Error == null;
            Finished?.Invoke(this);
            if (!IsAborted)
            {
                _finished?.Invoke(this);
            }
        }

        /// <summary>The request line, without its LF.</summary>
        protected abstract string Request { get; }

        /// <summary>Takes the arguments of an OK reply; false when they do not fit the request.</summary>
        protected virtual bool AcceptArguments(string[] arguments)
        {
            return arguments.Length == 0;
        }

        protected static string Escape(string text)
        {
            return Uri.EscapeDataString(text ?? string.Empty);
        }

        private static string[] Arguments(string[] words)
        {
            var arguments = new string[words.Length - 1];
            Array.Copy(words, 1, arguments, 0, arguments.Length);
            return arguments;
        }
    }

    /// <summary>Logs in with an account of the device.</summary>
    public class Login : Command
    {
        private readonly string _name;
        private readonly string _password;

        public Login(string name, string password, Action<Command> finished)
            : base(finished)
        {
            _name = name;
            _password = password;
        }

        protected override string Request
        {
            get { return "LOGIN " + Escape(_name) + " " + Escape(_password); }
        }
    }

    /// <summary>Reads one item of the device's control information.</summary>
    public class GetControlInfo : Command
    {
        public enum InfoType
        {
            ItemNumber
        }

        private readonly InfoType _infoType;

        public GetControlInfo(InfoType infoType, Action<Command> finished)
            : base(finished)
        {
            _infoType = infoType;
        }

        /// <summary>The value the device answered with.</summary>
        public string Info { get; private set; }

        protected override string Request
        {
            get { return "GETCONTROLINFO " + _infoType; }
        }

        protected override bool AcceptArguments(string[] arguments)
        {
            if (arguments.Length != 1)
            {
                return false;
            }
            Info = Uri.UnescapeDataString(arguments[0]);
            return true;
        }
    }

    /// <summary>Starts an update of the given length.</summary>
    public class LoadBegin : Command
    {
        private readonly long _length;

        public LoadBegin(long length, Action<Command> finished)
            : base(finished)
        {
            _length = length;
        }

        protected override string Request
        {
            get { return "LOADBEGIN " + _length.ToString(CultureInfo.InvariantCulture); }
        }
    }

    /// <summary>Sends one block of the update; the device answers with the bytes it has received.</summary>
    public class LoadData : Command
    {
        private readonly long _offset;
        private readonly byte[] _data;
        private readonly int _index;
        private readonly int _count;

        public LoadData(long offset, byte[] data, int index, int count, Action<Command> finished)
            : base(finished)
        {
            _offset = offset;
            _data = data;
            _index = index;
            _count = count;
        }

        /// <summary>The offset after this block: the bytes written once it succeeded.</summary>
        public long End
        {
            get { return _offset + _count; }
        }

        protected override string Request
        {
            get { return "LOADDATA " + _offset.ToString(CultureInfo.InvariantCulture) + " " + Convert.ToBase64String(_data, _index, _count); }
        }

        protected override bool AcceptArguments(string[] arguments)
        {
            long received;
            return arguments.Length == 1 && long.TryParse(arguments[0], NumberStyles.None, CultureInfo.InvariantCulture, out received) && received == End;
        }
    }

    /// <summary>Ends the update: the device checks the digest of what it received and installs it.</summary>
    public class LoadEnd : Command
    {
        private readonly string _digest;

        public LoadEnd(byte[] update, Action<Command> finished)
            : base(finished)
        {
            using (var sha = SHA256.Create())
            {
                _digest = BitConverter.ToString(sha.ComputeHash(update)).Replace("-", string.Empty).ToLowerInvariant();
            }
            // Checking and writing the update into flash takes the device longer than a request.
            Timeout = TimeSpan.FromSeconds(60);
        }

        protected override string Request
        {
            get { return "LOADEND " + _digest; }
        }
    }
}
