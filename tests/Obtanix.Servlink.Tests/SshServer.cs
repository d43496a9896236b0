/*
 * Starts a private sshd for the tests and tears it down again. The constructor creates a temp
 * folder with a new host key and config, and makes sure the test account exists with a fresh
 * random password. It then starts sshd in the foreground and polls its port until a connection is
 * accepted. Any failure is recorded in SkipReason instead of being thrown, so tests can skip;
 * sshd's stderr is gathered in Log for that reason text. Dispose kills the process, deletes the
 * folder and removes the account.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Obtanix.Servlink.Tests
{
    /// <summary>
    /// Debian's OpenSSH server on 127.0.0.2:22 (the port the connection builder probes), allowing
    /// TCP forwarding, with a test account made for the run; SkipReason tells why it could not be had.
    /// </summary>
    public sealed class SshServer : IDisposable
    {
        public const string Host = "127.0.0.2";
        public const string UserName = "servlinkssh";
        private const string Sshd = "/usr/sbin/sshd";

        /// <summary>
        /// Per-instance folder for the host key, config and pid file. Whether it exists tells
        /// Dispose if setup got far enough to need cleaning up.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "servlink-sshd-" + Guid.NewGuid().ToString("N"));
        private Process _process;

        public SshServer()
        {
            // 12 hex characters of a new GUID, so each run uses a different password.
            Password = Guid.NewGuid().ToString("N").Substring(0, 12);
            try
            {
                if (!File.Exists(Sshd))
                {
                    SkipReason = "sshd is not installed (.ci/run installs openssh-server).";
                    return;
                }
                // sshd does not start without its privilege-separation directory under /run.
                Directory.CreateDirectory("/run/sshd");
                Directory.CreateDirectory(_folder);
                Run("ssh-keygen", "-q -t ed25519 -N \"\" -f " + Path.Combine(_folder, "host_key"));
                // id exits non-zero when the account is missing; it is then created without a home
                // directory and with /bin/false as its shell.
                if (Run("id", UserName) != 0)
                {
                    Run("useradd", "-M -s /bin/false " + UserName);
                }
                // chpasswd reads user:password lines from standard input, so the password is not
                // passed as a command-line argument.
                Run("chpasswd", null, UserName + ":" + Password + "\n");
                var config = Path.Combine(_folder, "sshd_config");
                // Enables password login without PAM or keyboard-interactive, turns TCP forwarding
                // on and limits logins to the test account. StrictModes no relaxes sshd's
                // permission checks.
                File.WriteAllText(config, string.Join("\n",
                    "ListenAddress " + Host + ":22",
                    "HostKey " + Path.Combine(_folder, "host_key"),
                    "PidFile " + Path.Combine(_folder, "sshd.pid"),
                    "PasswordAuthentication yes",
                    "KbdInteractiveAuthentication no",
                    "UsePAM no",
                    "AllowTcpForwarding yes",
                    "AllowUsers " + UserName,
                    "StrictModes no") + "\n");
                // -D keeps sshd in the foreground so this Process is the server that Kill stops;
                // -e sends its log to stderr.
                _process = Process.Start(new ProcessStartInfo(Sshd, "-D -e -f " + config)
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                });
                // Each stderr line is appended to Log, which ends up in SkipReason if the port
                // never answers.
                _process.ErrorDataReceived += (s, e) => { if (e.Data != null) Log += e.Data + "\n"; };
                _process.BeginErrorReadLine();
                var started = Stopwatch.StartNew();
                // Polls every 100 ms for up to 60 seconds, giving up early if sshd exits.
                while (!_process.HasExited && started.Elapsed < TimeSpan.FromSeconds(60))
                {
                    if (Answers()) return;
                    Thread.Sleep(100);
                }
                SkipReason = "sshd did not start on " + Host + ":22: " + Log;
            }
            catch (Exception e)
            {
                SkipReason = "sshd could not be started: " + e.Message;
            }
        }

        public string Password { get; }

        public string SkipReason { get; private set; }

        public string Log { get; private set; } = string.Empty;

        public void Dispose()
        {
            // Kills only a running server, then allows it up to 5 seconds to exit.
            if (_process != null && !_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit(5000);
            }
            // The folder exists only when the constructor got past creating it, so only then is
            // the account removed.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
                Run("userdel", UserName);
            }
        }

        /// <summary>
        /// A completed TCP connect to port 22 means sshd is listening; a refusal surfaces as
        /// SocketException and yields false.
        /// </summary>
        private static bool Answers()
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(Host, 22);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs a tool to completion and returns its exit code. Input, when given, is written and
        /// stdin closed so the tool sees the end of it. Both output streams are read to their end
        /// before WaitForExit, and their text is discarded.
        /// </summary>
        private static int Run(string program, string arguments, string input = null)
        {
            var info = new ProcessStartInfo(program, arguments ?? string.Empty)
            {
                UseShellExecute = false,
                RedirectStandardInput = input != null,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(info))
            {
                if (input != null)
                {
                    process.StandardInput.Write(input);
                    process.StandardInput.Close();
                }
                process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
