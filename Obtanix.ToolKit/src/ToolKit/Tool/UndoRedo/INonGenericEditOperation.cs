namespace Obtanix.ToolKit.Tool.UndoRedo
{
    /// <summary>
    /// A change of one named property; edits of the same property made in quick succession are
    /// aggregated into one undo step.
    /// </summary>
    public interface INonGenericEditOperation : IChangeOperation
    {
        string PropertyName { get; }
    }
}
