/*
 * Provides the two ends used by the update pre-check tests. Application is the service provider an
 * UpdateLoaderFactory asks for the network, session, credentials and mismatch decision; it turns
 * each factory callback into a TaskCompletionSource that a test can await. Device starts the
 * device server on a loopback address with one account and, optionally, an item number.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Tcp;
using Obtanix.Tests;
using Obtanix.Update;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obtanix.VxService.Tests
{
    /// <summary>
    /// The application's side of the pre-check: its TCP/IP network, last connected to the device
    /// at host (no session open), or connected with the given session open, and a user who answers
    /// the login prompt with the given account and accepts a platform mismatch only when the test
    /// calls AcceptMismatch.
    /// </summary>
    internal sealed class Application : IUpdateLoaderFactoryServiceProvider, IDisposable
    {
        public readonly TcpNetwork Network;
        /// <summary>
        /// Each outcome uses TrySetResult, so only the first report is kept and a repeated callback
        /// does not throw.
        /// </summary>
        public readonly TaskCompletionSource<IUpdateLoader> Loader = new TaskCompletionSource<IUpdateLoader>();
        public readonly TaskCompletionSource<string> Failure = new TaskCompletionSource<string>();
        public readonly TaskCompletionSource<Action> Mismatch = new TaskCompletionSource<Action>();
        public readonly UpdateLoaderFactory Factory;
        private readonly AccountBasedSecurityCredentials _account;
        private readonly ISession _session;

        public Application(string host, string platformId, AccountBasedSecurityCredentials account)
            : this(CreateNetwork(host), null, platformId, account)
        {
        }

        public Application(TcpNetwork network, ISession session, string platformId, AccountBasedSecurityCredentials account)
        {
            _account = account;
            _session = session;
            Network = network;
            // The factory reports its loader through Loader, and Build is posted to Loop.Instance
            // rather than called inside the constructor.
            Factory = new UpdateLoaderFactory(new ImmutableUpdateInfo(platformId), loader => Loader.TrySetResult(loader), this);
            Loop.Instance.Post(state => Factory.Build(), null);
        }

        private static TcpNetwork CreateNetwork(string host)
        {
            // The protocol factory is created on the loop by Run, which hands back its result.
            var protocol = Loop.Instance.Run(() => new Tcp.ApplicationProtocolFactory());
            var network = new TcpNetwork(new MemoryPropertiesStore(), new ITcpApplicationProtocolFactory[] { protocol });
            ((NetworkProperties)network.Properties).LastConnectedDeviceIdsForSelectedProtocol = new[] { protocol.CreateDeviceIdentifier(host, Tcp.ApplicationProtocolFactory.DefaultPortNumber) };
            return network;
        }

        public void GetNetwork(Action<INetwork, ISession> networkSupplied) => networkSupplied(Network, _session);

        public void GetSessionCredentials(ISession session, Action<AccountBasedSecurityCredentials> credentialsSupplied) => credentialsSupplied(_account);

        /// <summary>
        /// The accept action is only stored, so the mismatch is accepted only if the test invokes
        /// it.
        /// </summary>
        public void PlatformIdMismatch(Action accept) => Mismatch.TrySetResult(accept);

        /// <summary>
        /// State reports are ignored.
        /// </summary>
        public void StateChanged(string state)
        {
        }

        public void BuildFailure(string failure) => Failure.TrySetResult(failure);

        public void Dispose()
        {
            Network.Dispose();
        }
    }

    /// <summary>The stand-in device's VxService on port 667 of a loopback address, with one account.</summary>
    internal static class Device
    {
        public static readonly AccountBasedSecurityCredentials Account = new AccountBasedSecurityCredentials("service", "pass word");

        public static VxServiceServer.VxServiceServer Start(string host, string itemNumber)
        {
            var server = new VxServiceServer.VxServiceServer(IPAddress.Parse(host));
            // The server stores accounts as name-to-password entries.
            server.Accounts[Account.Name] = Account.Password;
            // With a null itemNumber, ControlInfo gets no ItemNumber entry.
            if (itemNumber != null)
            {
                server.ControlInfo["ItemNumber"] = itemNumber;
            }
            try
            {
                server.Start();
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.AccessDenied)
            {
                // When binding the port is refused, the test is skipped instead of failing.
                Skip.If(true, "Listening on port 667 needs root (or a lowered net.ipv4.ip_unprivileged_port_start).");
            }
            return server;
        }
    }
}
