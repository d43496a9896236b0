namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The view of a control that a parameter group shows as one of its rows: the group lays the
    /// row out itself, so the view lets go of the size and place it took from its descriptor.
    /// </summary>
    public interface IParameterGroupRowView
    {
        void ClearSizeLocationBindings();
    }
}
