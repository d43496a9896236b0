namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Common ground of the control view models; holds the choice, saved with each descriptor, of
    /// which side of its value a control shows its identifier.
    /// </summary>
    public abstract class ToolControlViewModelBase
    {
        public enum IdentifierPosition
        {
            Left,
            Right
        }
    }
}
