using System;
using System.ComponentModel;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// The undo and redo lists of the page shown: the change history of the current page of the
    /// pages view model, followed as the page changes, for the drop-down lists of the undo and redo
    /// buttons. Choosing an entry undoes (or redoes) every change down to it; a failure is shown to
    /// the user.
    /// </summary>
    public class UndoRedoViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly PagesViewModel _pagesViewModel;
        private readonly IUserInteraction _userInteraction;
        private ChangeHistory _changeHistory;

        public UndoRedoViewModel(PagesViewModel pagesViewModel, IUserInteraction userInteraction)
        {
            _pagesViewModel = pagesViewModel;
            _userInteraction = userInteraction;
            _pagesViewModel.CurrentPageChanged += CurrentPageChanged;
            CurrentPageChanged(_pagesViewModel.CurrentPage);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The changes that can be undone, latest first; empty without a current page.
        /// </summary>
        public IChangeOperation[] UndoHistory => _changeHistory?.UndoHistory ?? new IChangeOperation[0];

        /// <summary>
        /// The changes that can be redone, latest undone first; empty without a current page.
        /// </summary>
        public IChangeOperation[] RedoHistory => _changeHistory?.RedoHistory ?? new IChangeOperation[0];

        public bool CanUndoTo(object changeOperation)
        {
            return changeOperation is IChangeOperation && Array.IndexOf(UndoHistory, changeOperation) >= 0;
        }

        /// <summary>
        /// Undoes the latest changes down to and including the one given.
        /// </summary>
        public void UndoTo(object changeOperation)
        {
            Run(() => _changeHistory.UndoTo((IChangeOperation)changeOperation));
        }

        public bool CanRedoTo(object changeOperation)
        {
            return changeOperation is IChangeOperation && Array.IndexOf(RedoHistory, changeOperation) >= 0;
        }

        /// <summary>
        /// Redoes the changes undone last, up to and including the one given.
        /// </summary>
        public void RedoTo(object changeOperation)
        {
            Run(() => _changeHistory.RedoTo((IChangeOperation)changeOperation));
        }

        public void Dispose()
        {
            _pagesViewModel.CurrentPageChanged -= CurrentPageChanged;
            FollowChangeHistory(null);
        }

        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                var operationName = exception is UndoRedoException undoRedoException ? undoRedoException.OperationName : "Unknown Action";
                _userInteraction.InformUser("", "Unable to execute action:\n\n" + operationName + "\n\nError: " + exception.Message);
            }
        }

        private void CurrentPageChanged(Page page)
        {
            FollowChangeHistory(page?.ChangeHistory);
        }

        private void FollowChangeHistory(ChangeHistory changeHistory)
        {
            if (_changeHistory != null)
            {
                _changeHistory.UndoHistoryChanged -= UndoHistoryChanged;
                _changeHistory.RedoHistoryChanged -= RedoHistoryChanged;
            }

            _changeHistory = changeHistory;
            if (_changeHistory != null)
            {
                _changeHistory.UndoHistoryChanged += UndoHistoryChanged;
                _changeHistory.RedoHistoryChanged += RedoHistoryChanged;
            }

            UndoHistoryChanged();
            RedoHistoryChanged();
        }

        private void UndoHistoryChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UndoHistory)));
        }

        private void RedoHistoryChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RedoHistory)));
        }
    }
}
