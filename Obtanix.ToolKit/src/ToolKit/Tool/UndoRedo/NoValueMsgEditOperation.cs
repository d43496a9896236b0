/*
 * Edit operation whose label names only the property, such as "Change Opacity", for values that do
 * not read well as text.
 */
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    public class NoValueMsgEditOperation<T> : EditOperation<T>
    {
        public NoValueMsgEditOperation(Node node, string propertyName, T oldValue, T newValue)
            : base(node, propertyName, oldValue, newValue)
        {
        }

        public override string ToString()
        {
            return "Change " + PropertyName;
        }
    }
}
