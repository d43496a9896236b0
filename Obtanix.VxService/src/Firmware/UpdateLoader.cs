using System;
using System.Collections.Generic;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Tcp;
using Obtanix.Update;
using Obtanix.VxService;
using Obtanix.VxService.Commands;

namespace Obtanix.Firmware
{
    /// <summary>
    /// Loads an update over the VxService session that the pre-check (UpdateLoaderFactory) opened
    /// and handed on, together with its network: LOADBEGIN, the update in LOADDATA blocks, then
    /// LOADEND, all queued on the connection at once, which sends them one at a time. The
    /// application network stays quiet (SuspendCommunications) until the load ends. Finishing,
    /// failing or disposing closes the VxService network.
    /// </summary>
    public class UpdateLoader : IUpdateLoader
    {
        private const int BlockSize = 1024;

        private readonly TcpNetwork _network;
        private readonly Session _session;
        private readonly INetwork _applicationNetwork;
        private readonly List<Command> _commands = new List<Command>();
        private Action<long> _written;
        private Action _finished;
        private Action<string> _failed;
        private bool _isDisposed;

        /// <summary>
        /// The session is already logged in (it logs in again by itself on a reconnect), so the
        /// update info and the credentials that the pre-check accepted are not needed again.
        /// </summary>
        public UpdateLoader(ImmutableUpdateInfo update, TcpNetwork network, Session session, INetwork applicationNetwork, AccountBasedSecurityCredentials credentials)
        {
            _network = network;
            _session = session;
            _applicationNetwork = applicationNetwork;
        }

        public void Load(Stream update, Action<long> written, Action finished, Action<string> failed)
        {
            _written = written;
            _finished = finished;
            _failed = failed;

            var image = new MemoryStream();
            update.CopyTo(image);
            var data = image.ToArray();

            _commands.Add(new LoadBegin(data.Length, CommandFinished));
            for (int index = 0; index < data.Length; index += BlockSize)
            {
                _commands.Add(new LoadData(index, data, index, Math.Min(BlockSize, data.Length - index), CommandFinished));
            }
            _commands.Add(new LoadEnd(data, CommandFinished));

            _applicationNetwork.SuspendCommunications();
            _session.Reconnecting += ConnectionLost;
            _session.Aborted += ConnectionLost;
            _session.Disposed += ConnectionLost;
            foreach (var command in _commands)
            {
                _session.Connection.Send(command);
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            foreach (var command in _commands)
            {
                _session.Connection?.Abort(command);
            }
            _session.Reconnecting -= ConnectionLost;
            _session.Aborted -= ConnectionLost;
            _session.Disposed -= ConnectionLost;
            _network.Dispose();
            if (_finished != null)
            {
                _applicationNetwork.RestoreCommunications();
            }
        }

        private void CommandFinished(Command command)
        {
            if (_isDisposed)
            {
                return;
            }
            if (!command.DidSucceed)
            {
                End(() => _failed("The device refused the update: " + command.Error));
            }
            else if (command is LoadData)
            {
                _written(((LoadData)command).End);
            }
            else if (command is LoadEnd)
            {
                End(_finished);
            }
        }

        private void ConnectionLost(ISession session)
        {
            End(() => _failed("Connection with the device was lost.  The update was not loaded."));
        }

        private void End(Action report)
        {
            if (_isDisposed)
            {
                return;
            }
            Dispose();
            report();
        }
    }
}
