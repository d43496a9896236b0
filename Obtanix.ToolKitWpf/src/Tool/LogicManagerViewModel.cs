#region using

using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

#endregion using

namespace Obtanix.ToolKitWpf.Tool
{
   #region public class LogicManagerViewModel : LogicManagerViewModelBase

   /// <summary>
   /// Used to display a title for a parameter.  The value has three states, TRUE, FALSE, or unknown.
   /// This value acts as an input value to other functions within each LogicManager.
   /// </summary>
   public class LogicManagerViewModel : ToolKit.Tool.LogicManagerViewModelBase
   {

      #region private readonly IUserInteraction _userInteraction;

      private readonly IUserInteraction _userInteraction;

      #endregion private readonly IUserInteraction _userInteraction;

      #region private bool _isUserEditing;

      private bool _isUserEditing;

      #endregion private bool _isUserEditing;

      #region public LogicManagerViewModel ...

      /// <summary>
      /// Initializes a new instance of the <see cref="LogicManagerViewModel"/> class.
      /// </summary>
      /// <param name="descriptor">The descriptor.</param>
      /// <param name="registry">The parameter document used for updating the parameter used by this view model.</param>
      /// <param name="pollingGroupProvider">The polling group provider delegate.</param>
      /// <param name="userInteraction">An object supporting UserInteraction.</param>
      /// <param name="serviceProvider">The service provider.</param>
      public LogicManagerViewModel(ToolKit.Tool.LogicManagerControlDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IUserInteraction userInteraction, IServiceProvider serviceProvider) :
         base(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
      {
         _userInteraction = userInteraction;
      }

      #endregion public LogicManagerViewModel()

      /// <summary>
      /// Editing needs an OK status and a parameter that has a value. It is refused while a dialog
      /// is open or a write is still in flight, so two edits cannot overlap.
      /// </summary>
      public bool CanEdit()
      {
         return (Status == ParameterStatus.Ok) &&
                (Parameter != null) &&
                Parameter.IsValued &&
                !_isUserEditing &&
                !Parameter.IsWriting;
      }

      public void Edit(object commandParameter)
      {
         if(Parameter == null)
         {
            return;
         }
         // The flag is set before the dialog opens so that IgnoreValueUpdates stops live polling
         // from overwriting the displayed value during the edit.
         _isUserEditing = true;
         // The edit view model is disposed when the dialog closes. EditedValue is therefore read
         // before leaving the using block.
         using(LogicManagerEditPanelViewModel viewModel = new LogicManagerEditPanelViewModel(Title, Descriptor as LogicManagerControlDescriptor, Registry, PollingGroupProvider, _userInteraction, ServiceProvider))
         {
            bool isOk = _userInteraction.ShowDialog(viewModel);
            if(isOk)
            {
               // The flag stays set after OK until the write completes. WriteFinished clears it,
               // so stale polled values do not flash before the new value is confirmed.
               Parameter.WriteValue(viewModel.EditedValue, WriteFinished);
            }
            else
            {
               // On cancel nothing is written, so live updates resume at once.
               _isUserEditing = false;
            }
         }
      }

      #region protected override bool IgnoreValueUpdates

      /// <summary>
      /// True if updates regarding the parameter should be ignored.
      /// </summary>
      protected override bool IgnoreValueUpdates
      {
         get
         {
            return _isUserEditing;
         }
      }

      #endregion protected override bool IgnoreValueUpdates

      #region protected override void WriteFinished(bool succeeded)

      /// <summary>
      /// This method is called when a write has finished.
      /// </summary>
      /// <param name="succeeded">True if the write succeeded.</param>
      protected override void WriteFinished(bool succeeded)
      {
         // The flag is cleared before the base call, so that whatever the base does on completion
         // already sees updates as no longer ignored. This happens whether or not the write
         // succeeded.
         _isUserEditing = false;
         base.WriteFinished(succeeded);
      }

      #endregion protected override void WriteFinished(bool succeeded)
   }

   #endregion public class LogicManagerViewModel : LogicManagerViewModelBase
}
