/*
 * Collects the error, warning and information messages produced during a settings conversion,
 * through IUserMessages, and exposes them with counts and status text for a bound view. Each Add
 * method increments its counter at once on the caller's thread. It then posts the collection
 * change and any PropertyChanged notifications to the synchronization context captured in the
 * constructor. Closing the view calls CloseErrorsAndWarnings, which raises FinishedViewingMessages
 * for any subscriber.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Obtanix.SettingsConversion;

namespace Obtanix.ToolKitWpf.Settings
{
    public class SettingsConversionMessagesViewModel : IUserMessages, INotifyPropertyChanged
    {
        #region Public Event Handlers
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action FinishedViewingMessages;
        #endregion

        #region Private Fields
        private readonly SynchronizationContext _synchronizer;
        #endregion

        #region Constructors
        public SettingsConversionMessagesViewModel(bool showOkButton)
        {
            ShowOkButton = showOkButton;

            // Captured once here and used by every Add method. If the provider's context is null
            // at this point, each later Add call throws when it posts.
            _synchronizer = DataAccess.SynchronizationContextProvider.Singleton.Context;

            Messages = new ObservableCollection<MessageViewModel>();
        }
        #endregion

        #region Public Properties
        public bool ShowOkButton { get;}

        /// <summary>
        /// Sums counters that are incremented before their message is posted, so this can briefly
        /// exceed Messages.Count until the posted adds run.
        /// </summary>
        public int MessageCount { get { return ErrorCount + WarningCount + InformationCount; } }	

        public ObservableCollection<MessageViewModel> Messages { get; private set; }

        public int ErrorCount { get; private set; }

        public string ErrorMessagesStatus
        {
            get
            {
                // For example, a count of 0 gives "0 Errors", 1 gives "1 Error" and 3 gives "3
                // Errors".
                if (ErrorCount == 1)
                    return "1 Error";
                else
                    return ErrorCount.ToString() + " Errors";
            }
        }

        private int WarningCount { get; set; }

        public string WarningMessagesStatus
        {
            get
            {
                if (WarningCount == 1)
                    return "1 Warning";
                else
                    return WarningCount.ToString() + " Warnings";
            }
        }

        private int InformationCount { get; set; }

        public string ConversionMessage
        {
            get
            {
                // Depends only on ErrorCount, so any error selects the failure text even when
                // warnings are also present.
                if (ErrorCount > 0) return "Settings reassociation failed due to the following errors:";
                else return "Settings reassociated successfully.\n\nPlease review the following warnings and/or information:";
            }
        }
        #endregion



        #region Public Methods
        public bool CanCloseErrorsAndWarnings()
        {
            return true;
        }

        public void CloseErrorsAndWarnings()
        {
            FinishedViewingMessages?.Invoke();
        }

        /// <summary>
        /// Keeps only error entries and joins their ToString output, which is the Description, with
        /// "; ". For example, errors "A" and "B" give "A; B". It is empty when no error has been
        /// posted yet.
        /// </summary>
        public string ErrorsAsString => string.Join("; ", Messages.Where(item => { return item.MessageType == MessageType.Error; }));

        #endregion
        #region Public Methods

        /// <summary>
        /// Runs directly on the calling thread rather than through the synchronization context, and
        /// resets all three counters together.
        /// </summary>
        public void ClearMessages()
        {
            Messages.Clear();
            ErrorCount = 0;
            WarningCount = 0;
            InformationCount = 0;
        }

        public void AddError(string error)
        {
            // The counter changes before the post, so the status properties already read the new
            // count when the posted notification fires.
            ErrorCount++;

            // Post is asynchronous, so the message reaches Messages later on the captured context.
            _synchronizer.Post((state) =>
            {
                Messages.Add(new MessageViewModel(error, MessageType.Error));
                SignalPropertyChanged(nameof(ErrorMessagesStatus));
                SignalPropertyChanged(nameof(ConversionMessage));
            }, null);
        }

        public void AddWarning(string warning)
        {
            WarningCount++;

            _synchronizer.Post((state) =>
            {
                Messages.Add(new MessageViewModel(warning, MessageType.Warning));
                SignalPropertyChanged(nameof(WarningMessagesStatus));
                SignalPropertyChanged(nameof(ConversionMessage));
            }, null);
        }

        public void AddInformation(string information)
        {
            InformationCount++;

            // Raises no property notifications because no status text depends on InformationCount.
            _synchronizer.Post((state) =>
            {
                Messages.Add(new MessageViewModel(information, MessageType.Information));
            }, null);
        }
        #endregion

        #region Private methods
        private void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Public Types
        public enum MessageType
        {
            Error,
            Warning,
            Information
        }

        public class MessageViewModel
        {
            public MessageViewModel(string description, MessageType messageType)
            {
                Description = description;
                MessageType = messageType;
            }

            public string Description { get; private set; }

            public MessageType MessageType { get; private set; }

            /// <summary>
            /// Returning Description lets string.Join in ErrorsAsString produce the message text
            /// itself.
            /// </summary>
            public override string ToString()
            {
                return Description;
            }
        }
        #endregion
    }
}
