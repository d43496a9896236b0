/*
 * Runs the rig against the shared SshServer fixture, counting how often the connection asks for a
 * host-key decision and for credentials. Each test instance points the PKI store at its own temp
 * folder through a process environment variable and deletes it afterwards. As a result, a
 * remembered host key carries across connections only within one test. Tests skip when the fixture
 * could not start sshd.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid.Descriptors;
using Obtanix.Tests;
using Xunit;

namespace Obtanix.Servlink.Tests
{
    /// <summary>
    /// The SSH path: the device's SSH port answers, so the builder checks the host key, asks for
    /// credentials and tunnels the Servlink connection through a forwarded port.
    /// </summary>
    public class SshTunnelTests : IClassFixture<SshServer>, IDisposable
    {
        private readonly SshServer _ssh;
        private readonly string _keyStore = Path.Combine(Path.GetTempPath(), "servlink-pki-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Counters read by the assertions. xUnit builds a new instance for each test, so they
        /// start at zero.
        /// </summary>
        private int _fingerPrintRequests;
        private int _credentialsRequests;

        public SshTunnelTests(SshServer ssh)
        {
            _ssh = ssh;
            Environment.SetEnvironmentVariable(PkiCache.Core.PkiService.FolderSetting, _keyStore);
        }

        public void Dispose()
        {
            if (Directory.Exists(_keyStore)) Directory.Delete(_keyStore, true);
        }

        private Rig Connect(bool trustHostKey, params string[] passwords)
        {
            return new Rig(SshServer.Host,
                credentials: (session, supplied) =>
                {
                    // Hands out passwords in order and repeats the last once they run out. With
                    // ("wrong", pw), the first request gets "wrong" and every later one gets pw.
                    var password = passwords[Math.Min(_credentialsRequests++, passwords.Length - 1)];
                    supplied(new AccountBasedSecurityCredentials(SshServer.UserName, password));
                },
                fingerPrint: (session, fingerPrint, confirmed) =>
                {
                    _fingerPrintRequests++;
                    // CanCache lets a trusted key be stored, so a second connection in the same
                    // test is not asked again.
                    fingerPrint.CanTrust = trustHostKey;
                    fingerPrint.CanCache = true;
                    confirmed(fingerPrint);
                });
        }

        [SkippableFact]
        public void ConnectsThroughTheTunnelOnceTheHostKeyIsTrustedAndRemembersTheKey()
        {
            Skip.If(_ssh.SkipReason != null, _ssh.SkipReason);
            using (var rig = Connect(true, _ssh.Password))
            {
                var document = rig.WaitForDocument();
                var speed = Loop.Instance.Run(() => document.Parameter(new ParameterName("Engine.Speed")));
                var updated = new TaskCompletionSource<bool>();
                Loop.Instance.Run(() =>
                {
                    speed.SubscribeValueUpdatedNoImmediateCallback(p => updated.TrySetResult(true));
                    speed.UpdateValue();
                });
                Loop.Wait(updated.Task);

                Assert.Equal(1500, Loop.Instance.Run(() => speed.TextValue.AsInt()));
                Assert.True(rig.Session.IsLoggedInWithCredentials);
                // Logged in with credentials after exactly one fingerprint decision.
                Assert.Equal(1, _fingerPrintRequests);
            }
            using (var rig = Connect(true, _ssh.Password))
            {
                rig.WaitForDocument();
                // The cached key skips the fingerprint prompt on the second connection, but
                // credentials are asked for again, bringing the count to 2.
                Assert.Equal(1, _fingerPrintRequests);
                Assert.Equal(2, _credentialsRequests);
            }
        }

        [SkippableFact]
        public void RefusesAnUnknownHostKeyWhenTheUserDoesNotTrustIt()
        {
            Skip.If(_ssh.SkipReason != null, _ssh.SkipReason);
            using (var rig = Connect(false, _ssh.Password))
            {
                // An untrusted key ends the attempt through ConnectFailed before any password is
                // requested. No document arrives and no key store file is written.
                Loop.Wait(rig.ConnectFailed.Task);

                Assert.Equal(1, _fingerPrintRequests);
                Assert.Equal(0, _credentialsRequests);
                Assert.False(rig.Document.Task.IsCompleted);
                Assert.False(File.Exists(Path.Combine(_keyStore, PkiCache.Core.PkiService.StoreFileName)));
            }
        }

        [SkippableFact]
        public void AsksForCredentialsAgainAfterAWrongPassword()
        {
            Skip.If(_ssh.SkipReason != null, _ssh.SkipReason);
            using (var rig = Connect(true, "wrong", _ssh.Password))
            {
                rig.WaitForDocument();

                // The wrong first password is followed by a second request, which receives the
                // real one.
                Assert.Equal(2, _credentialsRequests);
            }
        }
    }
}
