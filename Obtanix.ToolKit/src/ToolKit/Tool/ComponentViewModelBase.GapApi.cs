namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Opening a component's parameter in the GAP application (the application's GAP link): a
    /// component that shows parameters says whether it can, and opens the one the user picked.
    /// </summary>
    public abstract partial class ComponentViewModelBase
    {
        /// <summary>
        /// True when the GAP link is there to open parameters with; a component without
        /// parameters has none.
        /// </summary>
        public virtual bool IsGapApiAvailable => false;

        /// <summary>
        /// True when a parameter of the component can be opened in GAP now.
        /// </summary>
        public virtual bool CanGoToGap()
        {
            return false;
        }

        /// <summary>
        /// Opens the parameter the user picked in GAP; a component without parameters has none to
        /// open.
        /// </summary>
        public virtual void GoToGap()
        {
        }
    }
}
