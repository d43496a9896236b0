/*
 * Runs a four-step lookup-table wizard as a state machine: the constructor subscribes to the
 * wizard's Next and Cancel buttons, builds a table of actions indexed by current state and button,
 * and shows the first panel. Each click looks up one action and runs it through DispatchEvent. A
 * successful step stores a selection and moves to the next prompt; a rejected step shows an error
 * and leaves the state unchanged. Output array, index array and input parameter are chosen in that
 * order, and every path ends in the finish state, where Next closes the wizard. Callers read
 * Cancelled, and LookupTableDescriptor only after a completed run.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Specification;
using Obtanix.SidBuilder.Specification.Descriptors;
using LookupTableDescriptor = Obtanix.SidBuilder.Specification.Descriptors.LookupTableDescriptor;

using LookupTableStateTable = System.Action[,];

namespace Obtanix.SidBuilder.Wizard
{
    /// <summary>
    /// Owns its three panels and its button subscriptions, so Dispose must be called to release
    /// both.
    /// </summary>
    internal class LookupTableCreator : IDisposable
    {
        public LookupTableCreator(IWizardUI wizardUI, ISidDocument sidDocument, SidSpecDocument sidSpecDocument)
		{
            _wizardUI = wizardUI;
            // Subscribing before PromptForOutputArray lets the first Next click reach the state
            // table.
            _wizardUI.NextButtonClicked += _nextButton_Click;
            _wizardUI.CancelButtonClicked += _cancelButton_Click;

            this._sidSpecDocument = sidSpecDocument;

            _arraySelectionPanel = new ArraySelectionPanel(sidDocument);
			_inputParamSelectionPanel = new IndexParameterSelectionPanel(sidDocument, sidSpecDocument);

            // Rows follow the numeric State values 0 to 3, and columns follow Event order (Next,
            // then Cancel), so reordering either enum breaks the lookup. In the finish row Cancel
            // does nothing, because the Cancel button is hidden there.
            _stateTable = new[,]
                              {
                                  /* WaitForOutputArraySelectResponse		*/
                                  {
                                      new Action(SetOutputArray), 
                                      new Action(Cancel)
                                  },
                                  /* WaitForIndexArraySelectResponse		*/
                                  {
                                      new Action(SetIndexArray), 
                                      new Action(Cancel)
                                  },
                                  /* WaitForInputSelectResponse	*/
                                  {
                                      new Action(SetInput), 
                                      new Action(Cancel)
                                  },
                                  /* WaitForUserFinishResponse*/
                                  {
                                      new Action(Close), 
                                      new Action(NoAction)
                                  }
                              };

            // The first panel is shown here, so the state is valid before any click can arrive.
            PromptForOutputArray();
		}

        public void Dispose()
        {
            // Unsubscribing keeps a shared wizard UI from calling into a disposed creator.
            _wizardUI.NextButtonClicked -= _nextButton_Click;
            _wizardUI.CancelButtonClicked -= _cancelButton_Click;

            _messagePanel.Dispose();
            _arraySelectionPanel.Dispose();
            _inputParamSelectionPanel.Dispose();
        }

        /// <summary>
        ///		Retrieves the new LookupTableDescriptor created by this function.
        /// </summary>
        public LookupTableDescriptor LookupTableDescriptor
        {
            get
            {
				// Builds a new descriptor on every read from the three stored selections, wrapping
				// the single index array and parameter name in one-element arrays. _indexParameter
				// is set only by SetInput, so reading this before that step throws.
				return new LookupTableDescriptor(_outputArray, new[]{_indexArray}, new[]{_indexParameter.Name});
            }
        }

        public bool Cancelled
        {
            get
            {
                return _cancelled;
            }
        }

        private void Close()
        {
            // Close our UI; it is disposed by whoever showed it. Mono's ShowDialog never returns for a
            // dialog disposed while it is shown.
            _wizardUI.Close();
        }

        private void PromptForOutputArray()
        {
            _currentState = State.WaitForOutputArraySelectResponse;
            // Next stays disabled until the panel reports a selection through
            // _arraySelectionPanel_ArraySelectionChange.
            _wizardUI.NextButtonEnabled = false;

            // Show the dialog
            _arraySelectionPanel.Initialize(_sidSpecDocument);
            _arraySelectionPanel.ArraySelectionEventHandler = _arraySelectionPanel_ArraySelectionChange;
            _wizardUI.SwitchPanel(_arraySelectionPanel,
                              "Output Array Selection",
                              "Select the output array.");
        }

        private void PromptForIndexArray()
        {
            _currentState = State.WaitForIndexArraySelectResponse;
			// Reuses the panel from the first step; Initialize resets it against the spec document
			// for the second choice.
			_arraySelectionPanel.Initialize(_sidSpecDocument);
			_arraySelectionPanel.ArraySelectionEventHandler = _arraySelectionPanel_ArraySelectionChange;
			_wizardUI.SwitchPanel(_arraySelectionPanel,
							  "Index Array Selection",
							  "Select the index array.");
        }

	    private void PromptForInputParam()
        {
			// Show the input parameter panel
			_currentState = State.WaitForInputSelectResponse;
            _inputParamSelectionPanel.ParamSelectionEventHandler = _indexParamSelectionPanel_ParamSelected;
			_wizardUI.SwitchPanel(_inputParamSelectionPanel,
							  "Lookup Input Selection",
							  "Select the input parameter.");
        }

	    private void SetOutputArray()
        {
			// An output array is rejected if the spec already has a lookup table keyed by its
			// name; returning without a state change keeps the user on this step.
			if (_sidSpecDocument.LookupTableDescriptors[_arraySelectionPanel.SelectedArray.Name] != null)
			{
				_wizardUI.ShowMessageBox("Output Array has already been used in a Lookup Table.", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
	
	        _wizardUI.NextButtonEnabled = false;

			_outputArray = _arraySelectionPanel.SelectedArray;
            PromptForIndexArray();
        }

        private void SetIndexArray()
        {
            // This is a reference comparison, so it rejects picking the exact object already
            // chosen as output.
            if (_arraySelectionPanel.SelectedArray == _outputArray)
            {
                _wizardUI.ShowMessageBox("Output Array and Index Array cannot be the same.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        
            _wizardUI.NextButtonEnabled = false;

            _indexArray = _arraySelectionPanel.SelectedArray;
            PromptForInputParam();
        }

        private void SetInput()
        {
            // Each setter disables Next before the next prompt, so a stale enabled state cannot
            // skip the next step's selection.
            _wizardUI.NextButtonEnabled = false;

            _indexParameter = _inputParamSelectionPanel.SelectedParameter;
            PromptForFinish();
        }

        private void PromptForFinish()
        {
            NotifyUserExit("Lookup Table created successfully.");
        }

        private void Cancel()
        {
            // The flag is set before the message panel appears, so Cancelled is already true when
            // the user presses Close.
            _cancelled = true;
            NotifyUserExit("Lookup Table Creation cancelled.");
        }

        private void NoAction()
        {
        }

        private void _nextButton_Click(object sender, EventArgs e)
        {
            // The state row and Next column pick the action. For example, in
            // WaitForIndexArraySelectResponse (1) with UserClickedNext (0), the action is
            // SetIndexArray.
            DispatchEvent(_stateTable[(int) _currentState, (int) Event.UserClickedNext]);
        }

        private void _cancelButton_Click(object sender, EventArgs e)
        {
            DispatchEvent(_stateTable[(int) _currentState, (int) Event.UserCancelled]);
        }

        private void _arraySelectionPanel_ArraySelectionChange(bool arraySelected)
        {
            _wizardUI.NextButtonEnabled = arraySelected;
        }

        private void _indexParamSelectionPanel_ParamSelected(bool enabled)
        {
            _wizardUI.NextButtonEnabled = enabled;
        }

        /// <summary>
        /// Any exception from a step ends the wizard as cancelled, writes a trace line and shows
        /// the exception text on the message panel.
        /// </summary>
        private void DispatchEvent(Action methodDelegate)
        {
            try
            {
                methodDelegate();
            }
            catch (Exception e)
            {
                _cancelled = true;
                Trace.WriteLine("Exception calling method delegate in DispatchEvent().  Method name: " +
                                methodDelegate.Method.Name,
                                "Settings Loader");
                NotifyUserExit("An error occurred while saving settings.  The device settings may need " +
                               "to be resaved.\n\n" + e.Message);
            }
            finally // Ensure we are still usable
            {
                // Runs on success and on failure alike. After NotifyUserExit the button is hidden
                // anyway, so this only matters for steps that stay in place.
                _wizardUI.CancelButtonEnabled = true;
            }
        }

        /// <summary>
        /// Moves into the finish state, where Next, relabelled Close, is the only active button. A
        /// null ButtonText hides the message panel's own button.
        /// </summary>
        private void NotifyUserExit(string message)
        {
            _currentState = State.WaitForUserFinishResponse;
            _wizardUI.CancelButtonVisible = false;
            _wizardUI.NextButtonText = "Close";
            _wizardUI.NextButtonEnabled = true;
            _messagePanel.Message = message;
            _messagePanel.ButtonText = null;
            _messagePanel.Icon = SystemIcons.Information;

            _wizardUI.SwitchPanel(_messagePanel,
                              "Finished",
                              string.Empty);
        }

        #region Implementation

        private readonly MessagePanel _messagePanel = new MessagePanel();
        private readonly SidSpecDocument _sidSpecDocument;
        private readonly LookupTableStateTable _stateTable;
		private readonly ArraySelectionPanel _arraySelectionPanel;

        private State _currentState;
        private SpecItemDescriptor _outputArray;
        private SpecItemDescriptor _indexArray;
        private SpecItemDescriptor _indexParameter;
        private bool _cancelled;
        private readonly IndexParameterSelectionPanel _inputParamSelectionPanel;
        private readonly IWizardUI _wizardUI;

        private enum State
        {
            WaitForOutputArraySelectResponse = 0,
            WaitForIndexArraySelectResponse = 1,
            WaitForInputSelectResponse = 2,
            WaitForUserFinishResponse = 3,
        }

        private enum Event
        {
            UserClickedNext,
            UserCancelled,
        }
    }

    #endregion
}
