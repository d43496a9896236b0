/*
 * Parameter-tree node that acts like its numeric base node, passing constructor arguments through
 * unchanged, and differs only in the icon it reports.
 */
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
    public class AnalogEnumNode : NumericNode
    {
        public AnalogEnumNode(
            ToolParameterName toolParameterName,
            ParameterDescriptor paramDescriptor,
            IDescriptorProvider descriptorProvider) :
            base(toolParameterName, paramDescriptor, descriptorProvider)
        {
        }

        public override string ImageSource
        {
            // Relative WPF pack URI pointing into the ToolKit assembly's embedded resources.
            get { return "/ToolKit;component/Images/Enum.png"; }
        }
    }
}
