/*
 * Runs an application load against a Servlink session one request at a time. Each read goes out
 * through Send, and its reply comes back through Finish, which drops any reply that is no longer
 * the pending request or that arrives after disposal. ReadProgrammingProtection stores the
 * device's seed, and CreateProgrammingLogin passes that stored seed to the login factory, so the
 * read has to come first. Program hands the segments to a DeviceProgrammer, which reports through
 * the listener methods, and these forward to the callbacks saved by the latest Program call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Servlink;
using Obtanix.Servlink.Programming;
using Obtanix.Servlink.Request;
using Obtanix.Servlink.Request.Programming;
using ServlinkSession = Obtanix.Servlink.ISession;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// The Servlink requests an application load runs on a session: the device's application
    /// identifier (GetApplicationId), its programming seed (GetProgrammingSeed; a device that gives
    /// one wants the key of it, ProgrammingSecurityLoginOperationFactory), and the programming
    /// (DeviceProgrammer, reporting here as its IProgrammingListener), after which the device
    /// restarts into the application by itself.
    /// </summary>
    internal sealed class ServlinkApplicationLoader : IApplicationLoader, IProgrammingListener
    {
        private readonly ServlinkSession _session;
        private Request _request;
        private DeviceProgrammer _programmer;
        /// <summary>
        /// Empty until ReadProgrammingProtection stores a reply, so a login created before that
        /// gets a zero-length seed rather than null.
        /// </summary>
        private byte[] _seed = new byte[0];
        /// <summary>
        /// These three callbacks are set by Program and used only by the listener methods, because
        /// DeviceProgrammer reports through those methods and not through delegates.
        /// </summary>
        private Action<long> _written;
        private Action _programmed;
        private Action<string> _failed;
        private bool _isDisposed;

        public ServlinkApplicationLoader(ServlinkSession session)
        {
            _session = session;
        }

        /// <summary>
        /// Any live connection counts, and no capability of the device is checked.
        /// </summary>
        public bool SupportsProgramming => _session.Connection != null;

        public void ReadIdentification(Action<string> read, Action<string> failed)
        {
            // failed serves twice: Send calls it for a lost connection, and Finish calls it for an
            // unsuccessful reply.
            Send(new GetApplicationId(request => Finish(request, () => read(((GetApplicationId)request).Identifier), failed,
                "The device did not report its application.")), failed);
        }

        public void ReadProgrammingProtection(Action<bool> read, Action<string> failed)
        {
            Send(new GetProgrammingSeed(request => Finish(request, () =>
            {
                _seed = ((GetProgrammingSeed)request).Seed;
                // Any non-empty seed means the device is protected, and an empty array reports no
                // protection.
                read(_seed.Length > 0);
            }, failed, request.IsSupported ? "The device did not give its programming seed." : "The device does not offer programming.")), failed);
        }

        public IProgrammingSecurityLoginOperationFactory CreateProgrammingLogin()
        {
            return new ProgrammingSecurityLoginOperationFactory(_session, _seed);
        }

        public void Program(ApplicationFile application, Action<long> written, Action finished, Action<string> failed)
        {
            _written = written;
            _programmed = finished;
            _failed = failed;
            _programmer?.Dispose();
            _programmer = new DeviceProgrammer(_session, this);
            // Each segment becomes an address/data pair, in the file's segment order.
            _programmer.Program(application.Segments.Select(segment => new KeyValuePair<uint, byte[]>(segment.Address, segment.Data)));
        }

        /// <summary>
        /// The device restarts by itself once programmed. A request on the old link finds it gone,
        /// so that the session connects again and identifies the device anew.
        /// </summary>
        public void Restart(Action<SessionRequestResult> restarted)
        {
            // The reply is ignored and success is reported at once, without waiting for the
            // request.
            Send(new GetApplicationId(request => { }), failed => { });
            restarted(SessionRequestResult.Succeeded);
        }

        public void Dispose()
        {
            // Set first, so Send and Finish report nothing from here on.
            _isDisposed = true;
            _programmer?.Dispose();
            _programmer = null;
            // Cleared before the abort, so a late reply for it fails Finish's identity check.
            var request = _request;
            _request = null;
            if (request != null)
            {
                _session.Connection?.AbortMessageExchange(request);
            }
        }

        #region IProgrammingListener

        public void OnBeginProgramming()
        {
        }

        public void OnBeginProgrammingFailed(int result)
        {
            // SecurityLockout gets the login message, and any other code gets the general one.
            _failed(result == (int)Request.ResultCodes.SecurityLockout
                ? "The device refused to start programming without the programming login."
                : "The device refused to start programming.");
        }

        public void OnDataWriteFailed(uint address, int result)
        {
            // Only the address is reported, as eight hex digits, so address 65536 reads
            // 0x00010000.
            _failed(string.Format("The device refused the data at 0x{0:X8}.", address));
        }

        public void OnDataWritten(uint address)
        {
            // Reports the programmer's running total, not the size of this one write.
            _written(_programmer.ByteCountWritten);
        }

        public void OnDeviceProgrammed()
        {
            _programmed();
        }

        public void OnDeviceProgrammingFailed()
        {
            _failed("The device did not accept the application.");
        }

        #endregion

        private void Send(Request request, Action<string> failed)
        {
            var connection = _session.Connection;
            // After disposal the request is dropped with no failure reported.
            if (_isDisposed)
            {
                return;
            }
            if (connection == null)
            {
                failed("The connection to the device was lost.");
                return;
            }
            // Only one request is tracked, so a later Send replaces this one, and a reply to this
            // one is then ignored.
            _request = request;
            connection.Send(request);
        }

        private void Finish(Request request, Action succeeded, Action<string> failed, string failure)
        {
            if (_isDisposed || request != _request)
            {
                return;
            }
            // Cleared before the callbacks run, so a callback that sends a new request records it
            // afresh.
            _request = null;
            if (request.DidSucceed)
            {
                succeeded();
            }
            else
            {
                failed(failure);
            }
        }
    }
}
