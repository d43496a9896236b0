using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Obtanix.DataAccess;
using Obtanix.ToolKit;

namespace Obtanix.GapApi
{
    /// <summary>
    /// Adds u/i specific logic around the GAP API.
    /// </summary>
    internal class GapApi
    {
        /// <summary>
        /// Caption used for every error shown through the supplied user interaction.
        /// </summary>
        private const string Title = "Go To GAP";
        /// <summary>
        /// Upper bound in milliseconds for a newly launched GAP process to come up before a client
        /// can be created.
        /// </summary>
        private const int ProcessStartTimeoutMs = 12500;
        private const int ConnectionTimeoutMs = 2000;
        /// <summary>
        /// Suffix appended to an HMI_PT block name to form the full name of its variable input
        /// field.
        /// </summary>
        private const string HmiPointInputFieldName = ".VAR";
        /// <summary>
        /// Prefix of the numbered event inputs on event blocks; the event index is appended, so
        /// index 3 gives ".IN_3".
        /// </summary>
        private const string EventStatusRepeatBlockInputFieldName = ".IN_";
        /// <summary>
        /// Only blocks whose name ends with this are followed backwards by GetNextInput.
        /// </summary>
        private const string NameBlockName = "NAME";
        /// <summary>
        /// GAP's install path under the 32-bit Program Files folder (C:\Program Files (x86)\Obtanix\GAP4\GAP4.exe
        /// on Windows); elsewhere the folder is where the ProgramFiles(x86) environment variable points.
        /// </summary>
        private static readonly string GapProgramPath = Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%"), "Obtanix", "GAP4", "GAP4.exe");

        private string _projectFileName;
        private GAPAPI.GAPAPIClient _gapApiClient;
        private IUserInteraction _userInteraction;
        private bool _createdNewGapInstance;
        /// <summary>
        /// The factory is bound to the install path, so a GAP installed elsewhere is neither found
        /// by IsGapInstalled nor launched.
        /// </summary>
        private readonly GAPAPI.GAPAPIClientFactory _gapApiClientFactory = new GAPAPI.GAPAPIClientFactory(GapProgramPath);

        /// <summary>
        /// Returns if gap is installed.
        /// </summary>
        public bool IsGapInstalled
        {
            get
            {
                return File.Exists(GapProgramPath);
            }
        }

        /// <summary>
        /// Gets the gap filename currently in use.
        /// </summary>
        public string ProjectFileName
        {
            get { return _projectFileName; }
        }

        /// <summary>
        /// Closes the client, if this tool instance created GAP, it will be closed.
        /// </summary>
        public async Task CloseClient()
        {
            // Only a GAP process this tool launched is closed; an instance the user already had
            // open is left running and only the client reference is dropped.
            if (_gapApiClient != null)
            {
                if (_createdNewGapInstance)
                {
                    await CloseAsync();
                }

                _gapApiClient = null;
            }

            // Clearing the file name forces the next operation to prompt for a GAP file again.
            _projectFileName = null;
            _createdNewGapInstance = false;
        }

        /// <summary>
        /// Goes to field in GAP.
        /// </summary>
        public async Task GoToFieldAsync(string fullFieldName, IUserInteraction userInteraction)
        {
            // Stored before any GAP call because errors and the GAP file prompt go through this
            // interaction.
            _userInteraction = userInteraction;

            if (!await ShowGapAsync())
            {
                return;
            }

            // A name with exactly one period, such as "A.B", is treated as a block; deeper names
            // are fields.
            if (IsBlockName(fullFieldName))
            {
                await GoToBlockAsync(fullFieldName);
            }
            else
            {
                await ExecuteOperationAsync(() => _gapApiClient.GoToFieldAsync(fullFieldName, false), "Unable to go to field.");
            }
        }

        /// <summary>
        /// Starts in the input to an event producer (LATCH_AE, LATCH_1 or EVENT_MGR) or scope and finds the first blocks 'event' and goes to the operator of that block.
        /// </summary>
        public async Task GoToEventInputAsync(string eventStatusName, int eventIndex, IUserInteraction userInteraction)
        {
            _userInteraction = userInteraction;

            if (!await ShowGapAsync())
            {
                return;
            }

            await GoToEventInputAsync(eventStatusName, eventIndex);
        }

        /// <summary>
        /// Helper method for GoToEventInputAsync(string,int,IUserInteraction)
        /// </summary>
        private async Task GoToEventInputAsync(string eventStatusName, int eventIndex)
        {
            // Gather the input and make GAP navigate to that input
            var blockProperties = await GetBlockPropertiesAsync(eventStatusName);
            string nextInputFieldName;
            // The block type decides how the event input is reached: HMI points are unwrapped by
            // recursing on the block they feed, event producers read their numbered IN_ input, and
            // any other type throws.
            switch (blockProperties.Type)
            {
                case "HMI_PT":
                    // Get input to signal block
                    string hmiPointInputFieldName = await GetHmiVarInput(eventStatusName);

                    // Get the event block the input leads to.
                    string nextBlockName = await GetBlockNameAsync(hmiPointInputFieldName);

                    // Check if that block is an event block
                    await GoToEventInputAsync(nextBlockName, eventIndex);
                    // The recursive call completes the navigation, so the walk below must not run
                    // for HMI points.
                    return;

                case "LATCH_AE":
                case "LATCH_1":
                case "LATCH1":
                case "EVENT_MGR":
                    //Gather the input to the IN_# dirty bit
                    nextInputFieldName = await GetInputValueAsync(eventStatusName + EventStatusRepeatBlockInputFieldName + eventIndex.ToString());

                    // If the input isn't blank, navigate through the generic go to input logic.
                    if (string.IsNullOrEmpty(nextInputFieldName))
                    {
                        await GoToBlockAsync(eventStatusName);
                        return;
                    }

                    break;

                default:
                    throw new Exception("Event block type is not supported for navigation: " + blockProperties.Type);
            }

            string lastInputFieldName = eventStatusName;
            // If the input value does not resolve to a block, there is no chain to walk and the
            // event block is shown instead.
            if (string.IsNullOrEmpty(await GetBlockNameAsync(nextInputFieldName)))
            {
                await GoToBlockAsync(eventStatusName);
                return;
            }

            // Walks backwards through connected NAME blocks, remembering the last input that
            // resolved to a block; the loop stops when a value no longer names a block.
            while (!string.IsNullOrEmpty(nextInputFieldName))
            {
                var nextBlockName = await GetBlockNameAsync(nextInputFieldName);
                if (string.IsNullOrEmpty(nextBlockName))
                {
                    break;
                }

                lastInputFieldName = nextInputFieldName;
                nextInputFieldName = await GetNextInput(nextBlockName);

                //// If the next input is empty, just go to the block rather than the input.
                if (string.IsNullOrEmpty(nextInputFieldName))
                {
                    await GoToBlockAsync(nextBlockName);
                    return;
                }
            }

            // Passing the stored interaction reuses the public entry, which shows GAP again before
            // going to the field.
            await GoToFieldAsync(lastInputFieldName, _userInteraction);
        }

        /// <summary>
        /// Goes to block in GAP.
        /// </summary>
        private async Task GoToBlockAsync(string blockName)
        {
            // Brings GAP forward before navigating so the selection is visible.
            await ShowGapAsync();
            await ExecuteOperationAsync(() => _gapApiClient.GoToBlockAsync(blockName), "Unable to add go to block.");
        }

        /// <summary>
        /// Gets a list of possible fields for a particular block.
        /// </summary>
        private async Task<string[]> GetBlockInputFieldsAsync(string blockName)
        {
            if (!await CanUseGapApiAsync())
            {
                return null;
            }

            var result = await _gapApiClient.GetBlockInputFieldsAsync(blockName);

            // Any non-success code becomes an exception, unlike the unavailable case, which
            // returns null.
            if (result.Result.ResultCode != GAPAPI.ResultCode.SUCCESS)
            {
                throw new Exception(string.Format("GetBlockInputField for {0} failed with result code {1}", blockName, result.Result.ResultCode));
            }

            return result.Value;
        }

        /// <summary>
        /// Brings the gap window to the front.
        /// </summary>
        private async Task<bool> ShowGapAsync()
        {
            await ExecuteOperationAsync(() => _gapApiClient.ShowGapAsync(), "Unable to show GAP.");
            // Reports whether a client exists after the show attempt; ExecuteOperationAsync has
            // already told the user if it did not.
            return _gapApiClient != null;
        }

        /// <summary>
        /// Closes gap.
        /// </summary>
        private async Task CloseAsync()
        {
            await ExecuteOperationAsync(() => _gapApiClient.CloseAsync(), "Unable to close GAP.");
        }

        /// <summary>
        /// Gets the full block name for the given field.
        /// </summary>
        private async Task<string> GetBlockNameAsync(string fullFieldName)
        {
            // If GAP cannot be reached an empty name is returned, which callers treat as "no
            // block" and stop walking.
            if (!await CanUseGapApiAsync())
            {
                return string.Empty;
            }

            var result = await _gapApiClient.GetBlockNameAsync(fullFieldName);

            if (result.Result.ResultCode != GAPAPI.ResultCode.SUCCESS)
            {
                throw new Exception(string.Format("GetBlockName for {0} failed with result code {1}", fullFieldName, result.Result.ResultCode));
            }

            return result.Value;
        }

        /// <summary>
        /// Get the value of the given input.
        /// </summary>
        private async Task<string> GetInputValueAsync(string fullInputFieldName)
        {
            if (!await CanUseGapApiAsync())
            {
                return string.Empty;
            }

            var result = await _gapApiClient.GetInputValueAsync(fullInputFieldName);

            if (result.Result.ResultCode != GAPAPI.ResultCode.SUCCESS)
            {
                throw new Exception(string.Format("GetInputValue for {0} failed with result code {1}", fullInputFieldName, result.Result.ResultCode));
            }

            return result.Value;
        }

        /// <summary>
        /// Return a block property structure from gap, which contains all the properties for a block (including type)
        /// </summary>
        /// <param name="blockName">Block to query properties on.</param>
        /// <returns>BlockProperty structure that contains the properties of the block.</returns>
        private async Task<GAPAPI.BlockProperties> GetBlockPropertiesAsync(string blockName)
        {
            if (!await CanUseGapApiAsync())
            {
                // A default structure is returned when GAP is unavailable, so its Type falls to
                // the unsupported branch of the event navigation and throws.
                return new GAPAPI.BlockProperties();
            }

            var result = await _gapApiClient.GetBlockPropertiesAsync(blockName);

            if (result.Result.ResultCode != GAPAPI.ResultCode.SUCCESS)
            {
                throw new Exception(string.Format("GetBlockProperties for {0} failed with result code {1}", blockName, result.Result.ResultCode));
            }

            return result.Value;
        }

        /// <summary>
        /// Executes operation on gapclientapi.
        /// </summary>
        private async Task ExecuteOperationAsync(Func<Task> operation, string failureMessage)
        {
            // The availability check may prompt for a file or launch GAP; when it still fails, the
            // user sees the message and the operation is skipped.
            if (!await CanUseGapApiAsync())
            {
                DisplayGapNotAvaliableError(failureMessage);
                return;
            }

            await operation();
        }

        /// <summary>
        /// Handles initializing and finding the correct instance of gap. Will return true if the gapApiClient object is set (not null).
        /// </summary>
        private async Task<bool> CanUseGapApiAsync(bool allowNewClientCreation = true)
        {
            // if gap was selected by user
            if (_gapApiClient != null)
            {
                var result = (await _gapApiClient.GetProjectFileNameAsync()).Value;

                // verify that it is the same gap file
                if (result.Equals(_projectFileName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                // since gap filename has changed, need to find different gap instance. So dispose of this client, and get a new one.
                _gapApiClient.Dispose();
                _gapApiClient = null;
            }

            //If a gapApiClient doesn't exist, use the factory to check for any already running instance or launch and gap selected.
            await InitializeGapApiAsync(allowNewClientCreation);
            return _gapApiClient != null;
        }

        /// <summary>
        /// Returns if there is just one period in the name.
        /// </summary>
        private bool IsBlockName(string name)
        {
            return name.Count(c => c == '.') == 1;
        }

        /// <summary>
        /// Returns the next input going backwards from the name block.
        /// </summary>
        private async Task<string> GetNextInput(string blockName)
        {
            // next input is only really applicable to 'NAME' blocks currently
            if (!blockName.EndsWith(NameBlockName))
            {
                return string.Empty;
            }

            var blockInputFields = await GetBlockInputFieldsAsync(blockName);
            if (blockInputFields == null || blockInputFields.Length < 1)
            {
                return string.Empty;
            }

            // retrieve the first block field, which should be the input.
            return await GetInputValueAsync(blockInputFields[0]);
        }

        /// <summary>
        /// Returns the value wired to the HMI point's ".VAR" input, or empty when the block has no
        /// such field or GAP is unavailable.
        /// </summary>
        private async Task<string> GetHmiVarInput(string blockName)
        {
            var blockInputFields = await GetBlockInputFieldsAsync(blockName);
            if (blockInputFields != null && blockInputFields.Contains(blockName + HmiPointInputFieldName))
            {
                return await GetInputValueAsync(blockInputFields.First(field => field.Equals(blockName + HmiPointInputFieldName)));
            }

            return string.Empty;
        }

        /// <summary>
        /// Displays error to ui.
        /// </summary>
        private void DisplayError(string errorMessage)
        {
            _userInteraction.DisplayError(Title, errorMessage);
        }

        /// <summary>
        /// Displays gap not available message.
        /// </summary>
        private void DisplayGapNotAvaliableError(string operationErrorMessage)
        {
            DisplayError("GAP is not available. " + operationErrorMessage);
        }

        /// <summary>
        /// Starts gap and creates the client.
        /// </summary>
        private async Task InitializeGapApiAsync(bool canCreateNewClientApi = true)
        {
            // With no project chosen yet the user is asked for a GAP file; cancelling leaves the
            // client null so callers report GAP as unavailable.
            if (string.IsNullOrEmpty(_projectFileName) && !_userInteraction.PromptForGapFile(out _projectFileName))
            {
                return;
            }

            //Call CreateClientExistingAsync, and if that fails and canCreateNewClientApi is true and call CreateClientNewAsync
            _gapApiClient = await _gapApiClientFactory.CreateClientExistingAsync(_projectFileName, ConnectionTimeoutMs, SynchronizationContextProvider.Singleton.Context);
            if (_gapApiClient == null && (canCreateNewClientApi == true))
            {
                _gapApiClient = await _gapApiClientFactory.CreateClientNewAsync(_projectFileName, ProcessStartTimeoutMs, ConnectionTimeoutMs, SynchronizationContextProvider.Singleton.Context);
                // Recorded only when this tool launched the process, so CloseClient knows it owns
                // GAP and may close it.
                _createdNewGapInstance = _gapApiClient != null;
            }

            if (_gapApiClient != null)
            {
                // When GAP closes on its own the client is cleared, so the next call reconnects or
                // relaunches instead of using a dead client.
                _gapApiClient.Closed += () => { _gapApiClient = null; };
            }
        }
    }
}
