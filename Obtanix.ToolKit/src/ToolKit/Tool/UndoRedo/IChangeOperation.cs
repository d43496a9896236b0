namespace Obtanix.ToolKit.Tool.UndoRedo
{
    /// <summary>
    /// One recorded design change; ToString is the text shown in the undo and redo lists.
    /// </summary>
    public interface IChangeOperation
    {
        void Undo();

        void Redo();
    }
}
