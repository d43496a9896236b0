namespace Obtanix.ToolKit
{
    /// <summary>
    /// Shows the write limits of the value being edited (e.g. its range), or clears them with an
    /// empty text. The window holding the editors implements it.
    /// </summary>
    public interface IWriteConstraintChangeService
    {
        void WriteConstraintChanged(string displayableWriteConstraint);
    }
}
