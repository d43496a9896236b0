/*
 * Defines a parameter-tree node that keeps all of the numeric node's behaviour and only swaps the
 * icon it reports for the enum image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obtanix.DataAccess;
using Obtanix.LicenseAuthorization;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Design.ParameterTree
{
    public class AnalogEnumNode : NumericNode
    {
        public AnalogEnumNode(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descriptorProvider) : base(toolParameterName, paramDescriptor, descriptorProvider)
        {
        }

        public override string ImageSource
        {
            get
            {
                // A WPF component resource path into the ToolKit assembly, returned unchanged for
                // every instance.
                return "/ToolKit;component/Images/Enum.png";
            }
        }
    }
}
