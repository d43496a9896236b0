/*
 * Holds the title, message and button labels for a message box shown during a run of operations,
 * and records the user's choice in Result. Each of the four action methods overwrites Result, so
 * the last one called wins.
 */
namespace Obtanix.ToolKitWpf.ViewModels
{
    public class MultiOperationMessageBoxViewModel
    {
        public MultiOperationMessageBoxViewModel(string title, string message, string applyText)
        {
            Title = title;
            Message = message;
            ApplyText = applyText;
            // Built from the apply label, so "Delete" gives "Delete Remaining".
            ApplyRemainingText = $"{applyText} Remaining";
        }

        public string Title { get; }

        public string Message { get; }

        public string ApplyText { get; }

        public string ApplyRemainingText { get; }

        public ToolKit.MultiOperationAction Result { get; private set; }

        public void Skip() => Result = ToolKit.MultiOperationAction.Skip;

        public void SkipRemaining() => Result = ToolKit.MultiOperationAction.SkipRemaining;

        public void Apply() => Result = ToolKit.MultiOperationAction.Apply;

        public void ApplyRemaining() => Result = ToolKit.MultiOperationAction.ApplyRemaining;
    }
}
