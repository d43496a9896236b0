namespace Obtanix.ToolKit.ToolGraph
{
    public abstract partial class Node
    {
        /// <summary>
        /// Removes every child, the last first, each as RemoveChildAt removes it.
        /// </summary>
        public void RemoveAllChildren()
        {
            for (int index = Children.Count - 1; index >= 0; index--)
            {
                RemoveChildAt(index);
            }
        }
    }
}
