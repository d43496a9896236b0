using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Obtanix.SidBuilder.Wizard
{
    using Event = SidBuildWizardEvents;
    using State = SidBuildWizardStates;
    using System.Threading;
    using System.Diagnostics;

    /// <summary>
    /// This wizard guides a user through the steps of acquiring parameter information from
    /// an object file to build a SID (Standard Interchange Data) Project.
    /// </summary>
    internal class SidBuildWizard : IDisposable
    {
        #region Private Member Fields

        /// <summary>
        /// A complex dispatch table which describes what actions should be taken in response to
        /// events as well as state transitions.
        /// </summary>
        private readonly Action[,] _stateTable;

        // Editor File Filter
        private const string ObjectFilesFilter = "Object files (*.cof;*.out;*.abs;*.elf)|*.cof;*.out;*.abs;*.elf";

        // SID Project Filter
        private const string SidProjectFileFilter = "SID project files (*.wsid_prj;*.sid_spec)|*.wsid_prj;*.sid_spec";

        /// <summary>
        /// A reference to the user interface that user interacts with.
        /// </summary>
        private IWizardUI _wizardUI;

        /// <summary>
        /// A reference to the service provider made available to this wizard by the controller application.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// The current state of the state machine.
        /// </summary>
        private State _currentState;

        /// <summary>
        /// Reference to the last used object file.
        /// </summary>
        private string _lastUsedObjectFile;

        /// <summary>
        /// The SID spec file.
        /// </summary>
        private SidProjectDocument _sidProjectDocument = null;

        /// <summary>
        /// A flag indicating whether the build was cancelled.
        /// </summary>
        private bool _cancelled;

        private ProjectFileSelectionPanel _projFileSelectionPanel = new ProjectFileSelectionPanel();
        private FileSelectionPanel _fileSelectionPanel = new FileSelectionPanel();
        private ProgressPanel _progressPanel = new ProgressPanel();
        private ListBoxPanel _listBoxPanel = new ListBoxPanel();
        private MessagePanel _messagePanel = new MessagePanel();

        /// <summary>
        /// Tokenized string warnings from the object file parser. Display at end of Wizard.
        /// </summary>
        private List<string> _warningMessages = new List<string>();

        /// <summary>
        /// Captured on the thread that constructs the wizard. The wizard must be created on the UI
        /// thread, or InitializeModel has no context to post back to.
        /// </summary>
        private SynchronizationContext _synchronizer = SynchronizationContext.Current;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes an instance of SidBuildWizard with no initial state.
        /// </summary>
        /// <param name="wizardUI"></param>
        public SidBuildWizard(IWizardUI wizardUI, IServiceProvider serviceProvider,
            string lastUsedObjectFile)
        {
            _wizardUI = wizardUI;
            _serviceProvider = serviceProvider;
            // Seeds the object file prompt. It is replaced and LastUsedObjectFileChanged is raised
            // each time parsing starts.
            _lastUsedObjectFile = lastUsedObjectFile;

            // initialize the user interface panels.
            _progressPanel.ProgressBar.Minimum = 0;
            _progressPanel.HeaderMessage = "Acquiring parameter information from the device.";

            _messagePanel.Icon = System.Drawing.SystemIcons.Information;
            _messagePanel.Message = "This wizard will guide you in creating or editing a SID project from device parameter information." +
                "\n\nClick Next to continue.";

            _wizardUI.SwitchPanel(_messagePanel, "SID Builder",
                "Welcome to the SID Builder Wizard.");

            // hook up user interface events.
            _wizardUI.NextButtonClicked += new EventHandler(_nextButton_Click);
            // Both handlers are removed again in Exit. Removal works because a new delegate to the
            // same method on the same instance compares equal.
            _wizardUI.CancelButtonClicked += new EventHandler(_cancelButton_Click);

            // Initialize the state table
            _stateTable =
                new Action[,]
                    {
                        // state: WaitForProjFileSelectResponse
                        {
                            new Action(PromptForProjFile),
                            new Action(Exit),
                            new Action(UnexpectedAction)
                        },
                        // state: WaitForFileSelectResponse
                        {
                            new Action(PromptForFile),
                            new Action(Exit),
                            new Action(UnexpectedAction)
                        },
                        // state: WaitForSidCreation
                        {
                            new Action(ParseObjectFile),
                            new Action(Exit),
                            new Action(UnexpectedAction)
                        },
                        // state: WaitForCancellation
                        {
                            new Action(NoAction),
                            new Action(Cancel),
                            new Action(UnexpectedAction)
                        },
                        // state: WaitForWizardFinish
                        {
                            new Action(Exit),
                            new Action(UnexpectedAction),
                            new Action(NoAction)
                        }
                   };
        }

        #endregion

        #region IDisposable Interface

        public void Dispose()
        {
            // Exit closes the UI and sets _wizardUI to null, so calling Dispose after the wizard
            // has already exited only disposes the panels.
            Exit();

            _projFileSelectionPanel.Dispose();
            _fileSelectionPanel.Dispose();
            _messagePanel.Dispose();
            _progressPanel.Dispose();
            _listBoxPanel.Dispose();
        }
        #endregion

        #region Events
        public event Action<string> LastUsedObjectFileChanged;
        #endregion

        #region Public properties
        /// <summary>
        /// Null until SidProjectDocument.Create succeeds, so it stays null after an error or
        /// cancellation.
        /// </summary>
        public SidProjectDocument SidSpecFileModel
        {
            get { return _sidProjectDocument; }
        }

        public bool Cancelled
        {
            get { return _cancelled; }
        }

        public string ProjectFileName
        {
            get { return _projFileSelectionPanel.FileNameSelected;  }
        }
        #endregion

        #region Private actions

        #region WaitForProjFileSelectResponse State Actions
        private void PromptForProjFile()
        {
            _currentState = State.WaitForProjFileSelectResponse;
           
            _wizardUI.NextButtonEnabled = false;

            _projFileSelectionPanel.FileFilter = SidProjectFileFilter;
            // Subscribed each time this action runs.
            _projFileSelectionPanel.CheckChanged += new Action(_projFileSelectionPanel_CheckChanged);
            _projFileSelectionPanel.FileNameChanged += new Action(_projFileSelectionPanel_FileNameChanged);
            _projFileSelectionPanel.FileNameSelected = "junk.fl";
            // Next requires both an option and a non-empty name. After this, the two panel
            // handlers below take over enabling it.
            _wizardUI.NextButtonEnabled = _projFileSelectionPanel.IsOptionChosen && 
                                          !string.IsNullOrEmpty(_projFileSelectionPanel.FileNameSelected);
            _wizardUI.SwitchPanel(_projFileSelectionPanel, "Select Project",
                "Would you like to create a new project file or open an existing SID project file?");
        }

        #endregion

        #region WaitForFileSelectResponse State Actions

        private void PromptForFile()
        {
            _currentState = State.WaitForFileSelectResponse;
           
            _wizardUI.NextButtonEnabled = false;

            _fileSelectionPanel.Message = "Click 'Browse' to select the file.";
            _fileSelectionPanel.FileFilter = ObjectFilesFilter;
            _fileSelectionPanel.FileNameChanged += 
                new FileSelectionEventHandler(_fileSelectionPanel_FileNameChanged);
            // Pre-fills the last used object file.
            _fileSelectionPanel.FileNameSelected = _lastUsedObjectFile;

            _wizardUI.SwitchPanel(_fileSelectionPanel, "Object File Selection",
                "Select the object file to build with");

        }

        #endregion

        #region WaitForSidCreation State Actions

        private void ParseObjectFile()
        {
            // Set before the work is queued, so a Cancel click during parsing uses row 3 of the
            // table.
            _currentState = State.WaitForSidCreation;

            // disable the forward button.
            _wizardUI.NextButtonEnabled = false;

            // update file history.
            _lastUsedObjectFile = _fileSelectionPanel.FileNameSelected;

            if (LastUsedObjectFileChanged != null)
            {
                LastUsedObjectFileChanged(_lastUsedObjectFile);
            }

            _progressPanel.HeaderMessage = "Reading parameter information from object file:\n\n"
                + _fileSelectionPanel.FileNameSelected;

            _progressPanel.Message = "Reading...";

            // Three units with one step here and one in InitializeModel. The bar shows 2 of 3 when
            // the finish panel replaces it.
            _progressPanel.ProgressBar.Maximum = 3;
            _progressPanel.ProgressBar.Step = 1;

            _wizardUI.SwitchPanel(_progressPanel, "Acquiring Parameter Information", "Please wait.");

            // Done before queuing so the progress panel is painted with a visible step before
            // parsing begins.
            _progressPanel.ProgressBar.PerformStep();

            // begin parsing the object file in a background thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback(InitializeModel));
        }
        
        /// <summary>
        /// Parses the object file into SID format and initializes the model.
        /// </summary>
        /// <param name="state"></param>
        private void InitializeModel(object state)
        {
            // Synchronize back to the UI thread.
            if (SynchronizationContext.Current == null)
            {
                // Thread-pool threads have no SynchronizationContext, so a null Current means this
                // is the worker call. The method is re-posted to the UI thread and the worker
                // returns. Parsing and all panel updates therefore run on the UI thread, after the
                // Next click handler has finished.
                _synchronizer.Post(st => InitializeModel(state), null);
                return;
            }

            // change UI to busy state.
            _wizardUI.ShowBusyState();

            try
            {
                try
                {
                    _progressPanel.ProgressBar.PerformStep();

                    // Parser warnings are collected into _warningMessages. NotifyUserExit lists
                    // them only when the build was not cancelled.
                    _sidProjectDocument = SidProjectDocument.Create(_projFileSelectionPanel.FileNameSelected, _fileSelectionPanel.FileNameSelected, _warningMessages);
                }
                finally
                {
                    // change UI to ready state.
                    _wizardUI.ShowReadyState();
                }

                // Reached only if Create did not throw. It sits inside the outer try, so a failure
                // while showing the finish panel is also reported as an error.
                PromptForFinish("Parameter information successfully read from the object file.");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message, "SidBuilder");
                Trace.WriteLine(ex.StackTrace);
                // Details go only to the trace output; the user sees a short message.
                NotifyUserError("Error opening file.");
            }
        }

        #endregion

        #region WaitForCancellation State Actions
        /// <summary>
        /// The null check makes repeated calls do nothing. This method runs from Dispose as well as
        /// from the state table.
        /// </summary>
        private void Exit()
        {
            // close the wizard.
            if (_wizardUI != null)
            {
                // unhook events
                _wizardUI.NextButtonClicked -= 
                    new EventHandler(_nextButton_Click);

                _wizardUI.CancelButtonClicked -= 
                    new EventHandler(_cancelButton_Click);

                // close the wizard; it is disposed by whoever showed it.
                _wizardUI.Close();
                // Later calls that use _wizardUI assume it is still set. Exit must be the last
                // action that touches the UI.
                _wizardUI = null;
            }
        }

        private void Cancel()
        {
            NotifyUserError("Parameter information acquisition cancelled.");
        }
        #endregion

        #region WaitForWizardFinish State Actions
        private void PromptForFinish(string message)
        {
            NotifyUserExit(message);
        }
        #endregion

        #region Unexpected State Actions

        private void UnexpectedAction()
        {
            NotifyUserError("An error occurred while acquiring parameter information." + 
                "\n\nDetails:\n" + "UnexpectedAction in state machine.");
        }

        private void NoAction()
        {
        }

        #endregion
        #endregion

        #region Private Event Handlers
        private void _nextButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Row is the current state and column is the event, both taken as integer enum
                // values. Rows follow SidBuildWizardStates order. The initial state 0 therefore
                // runs PromptForProjFile, and state 4 makes Next close the wizard.
                DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserClickedNext]);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString(), "SidBuilder");
                NotifyUserExit("An error occurred while opening the SID project." + 
                    "\n\nDetails:\n" + ex.Message);
            }
        }

        private void _cancelButton_Click(object sender, EventArgs e)
        {
            // Set before dispatch, so Cancelled is true even when the row leads to Exit or
            // UnexpectedAction. It also makes NotifyUserExit skip the warning list.
            _cancelled = true;
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserCancelled]);
        }

        private void _projFileSelectionPanel_FileNameChanged()
        {
            // Any non-empty name enables Next, whichever option is chosen.
            _wizardUI.NextButtonEnabled = !string.IsNullOrEmpty(_projFileSelectionPanel.FileNameSelected);
        }

        private void _projFileSelectionPanel_CheckChanged()
        {
            // Choosing New enables Next at once. Any other option leaves it disabled until
            // FileNameChanged supplies a name.
            _wizardUI.NextButtonEnabled = 
                _projFileSelectionPanel.OptionChosen == ProjectFileSelectionPanel.SidProjectDesignOption.New;
        }

        private void _fileSelectionPanel_FileNameChanged()
        {
            _wizardUI.NextButtonEnabled = true;
        }

        #endregion

        #region Private helper methods
        private void DispatchEvent(Action methodDelegate)
        {
            // dispatch the event and drive the simple state machine.
            try
            {
                // Exceptions thrown by an action are shown on the finish panel instead of
                // propagating to the button click.
                methodDelegate();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString(), "SidBuilder");
                NotifyUserExit("An error occurred while acquiring parameter information." + 
                                "\n\nDetails:\n" + ex.Message);
            }
        }

        private void NotifyUserError(string message)
        {
            NotifyUserExit(message);
            // Set after the panel is chosen. The warning check in NotifyUserExit sees the value
            // _cancelled had before this call.
            _cancelled = true;
        }

        private void NotifyUserExit(string message)
        {
            // Moves to the last table row, where Next runs Exit and Cancel has no effect. The
            // Cancel button is also hidden.
            _currentState = State.WaitForUserFinishResponse;
            _wizardUI.CancelButtonVisible = false;
            _wizardUI.NextButtonText = "&Close";
            _wizardUI.NextButtonEnabled = true;

            // Warnings are shown only for a run that was not cancelled. Otherwise the message
            // panel is reused with the given text.
            if (_warningMessages.Count > 0 && !_cancelled)
            {
                _listBoxPanel.MessageImage = System.Drawing.SystemIcons.Warning.ToBitmap();
                _listBoxPanel.MessageText = message + " But with the following warnings.";
                _listBoxPanel.Items.AddRange(_warningMessages.ToArray());

                _wizardUI.SwitchPanel(_listBoxPanel, "Finished", string.Empty);
            }
            else
            {
                _messagePanel.Message = message;
                _messagePanel.Icon = System.Drawing.SystemIcons.Information;

                _wizardUI.SwitchPanel(_messagePanel, "Finished", string.Empty);
            }
        }
        #endregion
    }

    /// <summary>
    /// Lists all the events that can be generated by the SID Builder Wizard.
    /// </summary>
    enum SidBuildWizardEvents : int
    {
        /// <summary>
        /// These values are column indexes into _stateTable, which has three columns. Renumbering
        /// them requires reordering every row.
        /// </summary>
        UserClickedNext = 0,
        UserCancelled = 1,
        SessionConnected = 2
    }

    /// <summary>
    /// Lists all the states that can be assumed by the SID Builder Wizard.
    /// </summary>
    enum SidBuildWizardStates : int
    {
        /// <summary>
        /// Value 0 is the default of _currentState, so the wizard starts here without any
        /// assignment.
        /// </summary>
        WaitForIntroResponse = 0,
        WaitForProjFileSelectResponse = 1,
        WaitForFileSelectResponse = 2,
        WaitForSidCreation = 3,
        WaitForUserFinishResponse = 4
    }
}
