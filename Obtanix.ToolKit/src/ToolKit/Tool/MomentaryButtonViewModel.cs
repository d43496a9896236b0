/*
 * Runs a button at runtime that keeps a device function active while the user holds it. A press
 * writes the function's invoke value, and a timer rewrites it before the function's timeout runs
 * out. A release writes the default value. A table of six states by four events maps presses,
 * releases, timer ticks and write completions to actions. Every dispatch runs under one lock
 * because the timer and write callbacks can arrive on other threads. ParametersAvailable must
 * resolve the function descriptor before the base binds the parameter.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Timers;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
   public class MomentaryButtonViewModel : SingleParameterComponentViewModel
   {
      /// <summary>
      /// Member order is the row index into _stateTable. The underscore states record a user action
      /// that arrived while a write was still in flight.
      /// </summary>
      private enum State
      {
         WaitForUserInvoked,
         Invoking,
         FunctionActive,
         Invoking_UserStopped,
         Stopping,
         Stopping_UserInvoked
      }

      /// <summary>
      /// Member order is the column index into _stateTable.
      /// </summary>
      private enum Event
      {
         UserInvoke,
         UserStop,
         TimerElapsed,
         ValueWritten
      }

      /// <summary>
      /// Example trace: a press in WaitForUserInvoked writes the invoke value and moves to
      /// Invoking. Its completion moves to FunctionActive and starts the timer. Each tick rewrites
      /// the value and returns to Invoking. A release in FunctionActive writes the default value
      /// and moves to Stopping. A release during Invoking waits in Invoking_UserStopped until that
      /// write completes. A press during Stopping is held in Stopping_UserInvoked and invokes once
      /// the stop write completes.
      /// </summary>
      readonly System.Action[,] _stateTable;
      readonly MomentaryButtonDescriptor _descriptor;
      readonly IUserInteraction _userInteraction;
      /// <summary>
      /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why ticks take
      /// _stateLock.
      /// </summary>
      readonly System.Timers.Timer _pulseTimer = new System.Timers.Timer();
      readonly object _stateLock = new object();
      ToolParameterName _toolFunctionName = new ToolParameterName(null, ParameterName.NullParameterName);
      MomentaryFunctionDescriptor _functionDescriptor = null;
      State _currentState;
      IParameterDocument _parameterDocument;

      public MomentaryButtonViewModel(
         MomentaryButtonDescriptor descriptor,
         ParameterDocumentUserRegistry registry,
         ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
         IServiceProvider serviceProvider,
         IUserInteraction userInteraction)
         : base(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
      {
         _descriptor = descriptor;
         _userInteraction = userInteraction;
         // Detached again in Dispose.
         _pulseTimer.Elapsed += _pulseTimer_Elapsed;

         // State = { WaitForUserInvoked, Invoking, FunctionActive, Invoking_UserStopped, Stopping, Stopping_UserInvoked }
         _stateTable = new System.Action[,]
         {
            { InvokeFunction, NoAction, NoAction, NoAction },
            { NoAction, GoToInvoking_UserStopped, NoAction, GoToFunctionActive },
            { NoAction, StopFunction, InvokeFunction, NoAction },
            { GoToInvoking, NoAction, NoAction, StopFunction },
            { GoToStopping_UserInvoked, NoAction, NoAction, GoToWaitForUserInvoked },
            { NoAction, GoToStopping, NoAction, InvokeFunction }
         };

         Initialize();
      }

      public override void Dispose()
      {
         base.Dispose();
         _pulseTimer.Elapsed -= _pulseTimer_Elapsed;
      }

      public LocalizedString ButtonText
      {
         get { return _descriptor.ButtonText; }
      }

      public MatchCollection HighlightedButtonText
      {
         get
         {
            // Returns matches only when the search highlight is on the button text;
            // DescriptorPropertyChanged signals the refresh.
            if((_descriptor.HighlightedProperty != null) &&
               (_descriptor.HighlightedProperty.PropertyName == "ButtonText"))
            {
               return _descriptor.HighlightedProperty.MatchingTextValues;
            }
            return null;
         }
      }
      public SerializableColor TextColor
      {
         get { return _descriptor.TextColor; }
      }

      public SerializableColor ButtonColor
      {
         get { return _descriptor.ButtonColor; }
      }

      public SerializableFontSize FontSize
      {
         get { return _descriptor.FontSize; }
      }

      public Obtanix.ToolKit.ImageRepresentations.Animation Animation
      {
         get
         {
            return _descriptor.Animation;
         }
      }

      public override void ParametersAvailable(
         IParameterDocument paramDocument,
         IParameterPollingGroupProvider pollingGroupProvider)
      {
         _parameterDocument = paramDocument;
         // If the function is missing or is not momentary, the base is never called, so no
         // parameter gets bound.
         _functionDescriptor = paramDocument.FunctionDescriptor(_descriptor.ParameterName) as MomentaryFunctionDescriptor;
         if(_functionDescriptor == null)
         {
            Error = "The function is not available from the device's application program.";
            SetInErrorState(ParameterStatus.PermanentError);
            return;
         }

         // Make our pulse slightly faster than needed to keep the function active - allow slop.
         _pulseTimer.Interval = (int)(_functionDescriptor.TimeoutTime * 1000 * 0.9);
         base.ParametersAvailable(paramDocument, pollingGroupProvider);
      }

      public override void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider)
      {
         if (Parameter != null)
         {
            // Drops any pending write so its completion cannot drive the table after the reset.
            Parameter.AbortWriteRequest();
         }
         _currentState = State.WaitForUserInvoked;
         base.ParametersUnavailable(pollingGroupProvider);
      }

      public override void SecurityLevelChanged(
         IParameterPollingGroupProvider pollingGroupProvider)
      {
         if (Parameter == null)
         {
            return;
         }

         if(Parameter.IsWriteRestricted)
         {
            SetWriteRestrictedState();
         }
         else
         {
            // Regaining write access starts again from the idle state.
            _currentState = State.WaitForUserInvoked;
            SetConnectedState();
         }
      }

      public override bool ReadOnly
      {
         get
         {
            return false;
         }
      }

      protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
      {
      }

      protected override void ParameterUnassigned()
      {
         _parameterDocument = null;
      }

      protected override IBasicOrArrayParameter GetParameter(IParameterDocument paramDocument)
      {
         // Depends on _functionDescriptor, which ParametersAvailable sets before calling the base.
         return paramDocument.FunctionParameter(_descriptor.ParameterName, _functionDescriptor.InvokeParameterDescriptor.Name);
      }

      protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
      {
         IDataTypeDescriptor dataTypeDescriptor = parameter.Descriptor.DataTypeDescriptor;
         // The invoke value is written as text, so only writeable boolean or integer parameters
         // qualify.
         return (parameter.IsWriteable) &&
                ((dataTypeDescriptor is BooleanDescriptor) ||
                 (dataTypeDescriptor is IntegerDescriptor));
      }

      protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
      {
         return new HelpInformationDescriptorViewModel(_descriptor.HelpInformation, ServiceProvider,
            () =>
            {
               if(!_descriptor.HelpInformation.UseSidDescription)
               {
                  return _descriptor.HelpInformation.Description;
               }

               // Parameter may be null here, so a null description is passed through.
               return _descriptor.HelpInformation.GetSidDescription(Parameter?.Descriptor?.Description);
            });
      }

      protected override void OnStatusChanged(ParameterStatus newStatus)
      {
         base.OnStatusChanged(newStatus);
         SignalPropertyChanged("Animation");
      }

      #region FSM functions

      void NoAction()
      {
      }

      void InvokeFunction()
      {
         // Stops ticks while the write is pending. Only GoToFunctionActive restarts the timer,
         // after the write succeeds.
         _pulseTimer.Stop();
         WriteValue(_functionDescriptor.InvokeValue);
         _currentState = State.Invoking;
      }

      void StopFunction()
      {
         _pulseTimer.Stop();
         // Cancels an in-flight invoke or pulse write before writing the default value.
         Parameter.AbortWriteRequest();
         WriteValue(_functionDescriptor.DefaultValue);
         _currentState = State.Stopping;
      }

      void WriteValue(string value)
      {
         // Completion calls InvokeParameterWriteFinished, which feeds the ValueWritten event.
         // Exceptions from starting the write are handled here, so DispatchEvent never sees them.
         try
         {
            ((IBasicParameter)Parameter).WriteValue(new TextValue(value), InvokeParameterWriteFinished, null);
         }
         catch(Exception e)
         {
            Trace.WriteLine("Error occurred while writing function invoke value for " + Parameter.Name + "\n" + e.ToString());
            _userInteraction.DisplayError(null, "Another write is pending.");
         }
      }

      void GoToFunctionActive()
      {
         _currentState = State.FunctionActive;
         _pulseTimer.Start();
      }

      void GoToInvoking_UserStopped()
      {
         _currentState = State.Invoking_UserStopped;
      }

      void GoToInvoking()
      {
         _currentState = State.Invoking;
      }

      void GoToStopping_UserInvoked()
      {
         _currentState = State.Stopping_UserInvoked;
      }

      void GoToStopping()
      {
         _currentState = State.Stopping;
      }

      void GoToWaitForUserInvoked()
      {
         _currentState = State.WaitForUserInvoked;
      }

      #endregion

      public void StartPressAction()
      {
         lock(_stateLock)
         {
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserInvoke]);
         }
      }

      public void StopPressAction()
      {
         lock(_stateLock)
         {
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.UserStop]);
         }
      }

      void InvokeParameterWriteFinished(bool succeeded)
      {
         // Callbacks that arrive after disposal are ignored.
         if(IsDisposed)
         {
            return;
         }

         if(!succeeded)
         {
            // A failed write skips the table and returns straight to idle.
            _userInteraction.DisplayError(null, "Value could not be written to the device.");
            lock(_stateLock)
            {
               _currentState = State.WaitForUserInvoked;
            }
         }
         else
         {
            lock(_stateLock)
            {
               DispatchEvent(_stateTable[(int)_currentState, (int)Event.ValueWritten]);
            }
         }
      }

      protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
      {
         base.DescriptorPropertyChanged(e);

         if(e.PropertyName == "HighlightedProperty")
         {
            SignalPropertyChanged("HighlightedButtonText");
         }
      }

      void _pulseTimer_Elapsed(object sender, EventArgs e)
      {
         lock(_stateLock)
         {
            DispatchEvent(_stateTable[(int)_currentState, (int)Event.TimerElapsed]);
         }
      }

      void DispatchEvent(System.Action methodDelegate)
      {
         // Runs inside the caller's lock. Any exception from an action resets the machine to idle.
         try
         {
            methodDelegate();
         }
         catch(Exception exception)
         {
            Trace.WriteLine(exception.ToString());
            _userInteraction.DisplayError(null, "An error occurred while executing this function.  See the diagnostic log for more information.");
            _currentState = State.WaitForUserInvoked;
         }
      }
   }
}
