// Stand-in for a device's VxService (a device is not rebuilt): answers the text requests that
// Obtanix.VxService/src/Commands/Commands.cs defines, one connection per thread, from its own
// accounts and control information. An update is received into memory and, when its length and
// SHA-256 digest match, kept as InstalledUpdate.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace VxServiceServer
{
    public sealed class VxServiceServer : IDisposable
    {
        public const int DefaultPort = 667;

        private readonly TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private volatile bool _isDisposed;

        public VxServiceServer(IPAddress address, int port = DefaultPort)
        {
            _listener = new TcpListener(address, port);
        }

        /// <summary>Account name to password.</summary>
        public IDictionary<string, string> Accounts { get; } = new Dictionary<string, string>();

        public const string AccountsFileSetting = "DEVICE_ACCOUNTS";

        /// <summary>
        /// The device's account table, which its Servlink device (stubs/ServlinkDevice) reads too: one
        /// "name TAB password TAB level" a line. When named, Accounts is read from it at each login, and
        /// a changed password is written to the account's line.
        /// </summary>
        public string AccountsFile { get; set; } = Environment.GetEnvironmentVariable(AccountsFileSetting);

        /// <summary>Control information by info type name (ItemNumber, ...).</summary>
        public IDictionary<string, string> ControlInfo { get; } = new Dictionary<string, string>();

        /// <summary>The last update received completely and intact.</summary>
        public byte[] InstalledUpdate { get; private set; }

        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "VxService accept" }.Start();
        }

        public void Dispose()
        {
            _isDisposed = true;
            _listener.Stop();
            lock (_clients)
            {
                foreach (var client in _clients)
                {
                    client.Close();
                }
            }
        }

        private void Accept()
        {
            try
            {
                while (!_isDisposed)
                {
                    var client = _listener.AcceptTcpClient();
                    lock (_clients)
                    {
                        _clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "VxService client" }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            var link = new Link();
            try
            {
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string answer;
                        try
                        {
                            answer = Answer(link, line.Split(' '));
                        }
                        catch (FormatException)
                        {
                            answer = "ERROR Bad request";
                        }
                        var reply = Encoding.ASCII.GetBytes(answer + "\n");
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>What one connection has done so far.</summary>
        private sealed class Link
        {
            public bool IsLoggedIn;
            public string Account;
            public MemoryStream Update;
            public long UpdateLength;
        }

        private string Answer(Link link, string[] request)
        {
            string password;
            if (request[0] == "LOGIN" && request.Length == 3)
            {
                if (AccountsFile != null)
                {
                    Accounts.Clear();
                    foreach (var fields in File.ReadAllLines(AccountsFile).Select(line => line.Split('\t')).Where(fields => fields.Length > 1))
                        Accounts[fields[0]] = fields[1];
                }
                link.IsLoggedIn = Accounts.TryGetValue(Uri.UnescapeDataString(request[1]), out password) && password == Uri.UnescapeDataString(request[2]);
                link.Account = link.IsLoggedIn ? Uri.UnescapeDataString(request[1]) : null;
                return link.IsLoggedIn ? "OK" : "ERROR Unknown account or wrong password";
            }
            if (!link.IsLoggedIn)
            {
                return "ERROR Not logged in";
            }
            switch (request[0])
            {
                case "CHANGEPASSWORD":
                    if (request.Length != 2)
                    {
                        break;
                    }
                    Accounts[link.Account] = Uri.UnescapeDataString(request[1]);
                    if (AccountsFile != null)
                    {
                        File.WriteAllLines(AccountsFile, File.ReadAllLines(AccountsFile).Select(line => line.Split('\t'))
                            .Select(fields => string.Join("\t", fields.Select((field, i) => i == 1 && fields[0] == link.Account ? Accounts[link.Account] : field))));
                    }
                    return "OK";
                case "GETCONTROLINFO":
                    string value;
                    return request.Length == 2 && ControlInfo.TryGetValue(request[1], out value) ? "OK " + Uri.EscapeDataString(value) : "ERROR No such control information";
                case "LOADBEGIN":
                    long length;
                    if (request.Length != 2 || !long.TryParse(request[1], NumberStyles.None, CultureInfo.InvariantCulture, out length))
                    {
                        break;
                    }
                    link.Update = new MemoryStream();
                    link.UpdateLength = length;
                    return "OK";
                case "LOADDATA":
                    long offset;
                    if (link.Update == null)
                    {
                        return "ERROR No update started";
                    }
                    if (request.Length != 3 || !long.TryParse(request[1], NumberStyles.None, CultureInfo.InvariantCulture, out offset) || offset != link.Update.Length)
                    {
                        return "ERROR Expected offset " + link.Update.Length;
                    }
                    var data = Convert.FromBase64String(request[2]);
                    if (offset + data.Length > link.UpdateLength)
                    {
                        return "ERROR The update is longer than announced";
                    }
                    link.Update.Write(data, 0, data.Length);
                    return "OK " + link.Update.Length.ToString(CultureInfo.InvariantCulture);
                case "LOADEND":
                    if (link.Update == null || request.Length != 2)
                    {
                        break;
                    }
                    var update = link.Update.ToArray();
                    link.Update = null;
                    if (update.Length != link.UpdateLength)
                    {
                        return "ERROR Received " + update.Length + " of " + link.UpdateLength + " bytes";
                    }
                    using (var sha = SHA256.Create())
                    {
                        if (!string.Concat(sha.ComputeHash(update).Select(b => b.ToString("x2"))).Equals(request[1], StringComparison.OrdinalIgnoreCase))
                        {
                            return "ERROR Digest mismatch";
                        }
                    }
                    InstalledUpdate = update;
                    return "OK";
            }
            return "ERROR Bad request";
        }
    }
}
