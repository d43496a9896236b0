/*
 * Finds or starts the server executable and hands back a connected, initialized GAPAPIClient. The
 * constructor fixes the executable path, either as given or under the 32-bit Program Files folder.
 * One overload attaches to a given process, another scans running processes by name for one whose
 * open project matches a file name, and CreateClientNewAsync starts a new process on a file and
 * waits until it shows a window and has finished loading. Failures are reported differently: the
 * first overload returns null, while the other two wrap any exception in a new one with a fixed
 * prefix.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GAPAPI
{
	public class GAPAPIClientFactory
	{
		private const string GapProcessName = "GAP4";

		private readonly string _serverApplicationPath;

		/// <summary>
		/// A null or empty argument selects the default install path.
		/// </summary>
		public GAPAPIClientFactory(string serverApplicationPath = null)
		{
			if (!string.IsNullOrEmpty(serverApplicationPath))
			{
				_serverApplicationPath = serverApplicationPath;
			}
			else
			{
				// Work out GAP location from Environment
				var programFilesPath = Environment.ExpandEnvironmentVariables(@"%ProgramFiles(x86)%");
				// ExpandEnvironmentVariables leaves an undefined variable as literal text, so this
				// path is only valid where the 32-bit Program Files variable exists.
				_serverApplicationPath = programFilesPath + @"\Obtanix\GAP4\GAP4.exe";
			}
		}

		/// <summary>
		/// Any exception from Create or InitializeAsync is swallowed: the partly built client is
		/// disposed and null is returned, so callers must test for null.
		/// </summary>
		public async Task<GAPAPIClient> CreateClientExistingAsync(Process existingProcess, int connectionTimout, SynchronizationContext synchronizationContext)
		{
			GAPAPIClient gapApiClient = null;
			try
			{
				gapApiClient = GAPAPIClient.Create(existingProcess, existingProcess.Id, connectionTimout, synchronizationContext);
				await gapApiClient.InitializeAsync();
			}
			catch (Exception)
			{
				gapApiClient?.Dispose();
				gapApiClient = null;
			}
			return gapApiClient;
		}

		/// <summary>
		/// Tries each running process with GapProcessName in turn, disposing every client that
		/// fails to initialize or has another project open. It returns the first match, or null
		/// when none matches or no such process runs.
		/// </summary>
		public async Task<GAPAPIClient> CreateClientExistingAsync(string projectFileName, int connectionTimout, SynchronizationContext synchronizationContext)
		{
			GAPAPIClient gapApiClient = null;
			try
			{
				var processes = new List<Process>(Process.GetProcessesByName(GapProcessName));
				foreach (var process in processes)
				{
					gapApiClient = GAPAPIClient.Create(process, process.Id, connectionTimout, synchronizationContext);
					if (gapApiClient != null)
					{
						var initializeResult = await gapApiClient.InitializeAsync();
						if (initializeResult.ResultCode == ResultCode.SUCCESS)
						{
							var projectNameResult = await gapApiClient.GetProjectFileNameAsync();
							// Compares the whole path string, ignoring case, so "C:\P\a.GAP4"
							// matches "c:\p\A.gap4" but not a relative form of the same file.
							if (!projectNameResult.Value.Equals(projectFileName, StringComparison.InvariantCultureIgnoreCase))
							{
								gapApiClient.Dispose();
							}
							else
							{
								return gapApiClient;
							}
						}
						else
						{
							gapApiClient.Dispose();
						}
					}
				}
			}
			catch (Exception ex)
			{
				gapApiClient?.Dispose();
				throw new Exception("There was a problem launching GAP:\n\n" + ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Checks the executable and the file before starting anything, so those errors leave no
		/// process behind.
		/// </summary>
		public async Task<GAPAPIClient> CreateClientNewAsync(string fileName, int processStartTimeout, int connectionTimout, SynchronizationContext synchronizationContext)
		{
			GAPAPIClient GAPAPIClient = null;
			try
			{
				if (!File.Exists(_serverApplicationPath))
				{
					throw new Exception("Please install GAP.");
				}

				if (string.IsNullOrWhiteSpace(fileName))
				{
					throw new Exception("GAP file name not provided.");
				}
				if (!File.Exists(fileName))
				{
					throw new Exception($"GAP file '{fileName}' not found.");
				}

				var process = new Process();
				process.StartInfo.FileName = _serverApplicationPath;
				// Quotes the path so a file name containing spaces reaches the process as one
				// argument.
				process.StartInfo.Arguments = @"""" + fileName + @"""";
				if (Environment.OSVersion.Version.Major >= 6)
				{
					process.StartInfo.UseShellExecute = true;
				}
				if (!process.Start())
				{
					throw new Exception($"GAP Process start failed '{process.StartInfo.FileName} {process.StartInfo.Arguments}'.");
				}

				// WaitForInputIdle only shows that the message loop is running; the window title
				// check below is still needed before the pipe is ready.
				// Mono has no input idle state and no window title: there Create below waits for the pipe.
				var hasWindow = Environment.OSVersion.Platform == PlatformID.Win32NT;
				if (hasWindow && !process.WaitForInputIdle(processStartTimeout))
				{
					throw new Exception("Timed out waiting for GAP to start.");
				}

				// The same timeout also bounds this title poll, so together with WaitForInputIdle
				// the wait can take up to twice processStartTimeout; 5000 ms gives about 10 s.
				var timeoutTime = DateTime.Now.AddMilliseconds(processStartTimeout);
				while (hasWindow && string.IsNullOrEmpty(process.MainWindowTitle))
				{
					if (timeoutTime < DateTime.Now)
					{
						throw new Exception("Timed out waiting for GAP to start.");
					}
					await Task.Delay(100);
					// Process caches MainWindowTitle, so Refresh is needed for the next check to
					// see a new title.
					process.Refresh();
				}

				GAPAPIClient = GAPAPIClient.Create(process, process.Id, connectionTimout, synchronizationContext);
				if (GAPAPIClient == null)
				{
					throw new Exception("The version of GAP installed on the machine does not support the requested API");
				}
							
				var initializeResult = await GAPAPIClient.InitializeAsync();
				if (initializeResult.ResultCode != ResultCode.SUCCESS)
				{
					throw new Exception("The version of GAP installed on the machine does not support the requested API version");
				}

				// Polls with no delay until the loading flag clears, so the client is returned
				// only once the project has loaded.
				var isLoadingProject = await GAPAPIClient.GetIsLoadingProjectAsync();
				while (isLoadingProject.Value)
				{
					isLoadingProject = await GAPAPIClient.GetIsLoadingProjectAsync();
				}

				return GAPAPIClient;
			}
			catch (Exception ex)
			{
				// Also catches the exceptions thrown above, so every message reaches the caller
				// with the "problem launching" prefix added.
				GAPAPIClient?.Dispose();
				throw new Exception("There was a problem launching GAP:\n\n" + ex.Message);
			}

		}
	}
}
