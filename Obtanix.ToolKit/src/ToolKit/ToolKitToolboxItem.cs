using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// What the components panel hands to the designer for a drag, a pick from the component list
    /// or a context menu entry: the control descriptors to place on a page, the descriptors of the
    /// SID parameters they show (by tool parameter name) with the provider that resolves those
    /// names, and the cursor shown while the item is being placed.
    /// </summary>
    public class ToolKitToolboxItem : ToolboxItem
    {
        /// <summary>
        /// One control that the cursor stands for, such as an entry of the component list.
        /// </summary>
        public ToolKitToolboxItem(IControlDescriptor controlDescriptor, Cursor cursor, IServiceProvider serviceProvider)
            : this(new[] { controlDescriptor }, null, null, serviceProvider)
        {
            Cursor = cursor;
        }

        public ToolKitToolboxItem(IControlDescriptor[] controlDescriptors, IDictionary<ToolParameterName, IParameterDescriptor> parameterDescriptors,
            IDescriptorProvider descriptorProvider, IServiceProvider serviceProvider)
        {
            ControlDescriptors = controlDescriptors;
            ParameterDescriptors = parameterDescriptors;
            DescriptorProvider = descriptorProvider;
            ServiceProvider = serviceProvider;
        }

        public ToolKitToolboxItem(IControlDescriptor[] controlDescriptors, IDictionary<ToolParameterName, IParameterDescriptor> parameterDescriptors,
            IDescriptorProvider descriptorProvider, PresentationFactory presentationFactory)
            : this(controlDescriptors, parameterDescriptors, descriptorProvider, (IServiceProvider)null)
        {
            PresentationFactory = presentationFactory;
        }

        /// <summary>
        /// A new item from a template (a list entry that is picked or dragged): its controls are
        /// copies, so that each placing puts new controls on the page and the template stays as it
        /// is.
        /// </summary>
        public ToolKitToolboxItem(ToolKitToolboxItem template)
            : this(template.ControlDescriptors.Select(descriptor => descriptor.DeepCopy<IControlDescriptor>()).ToArray(),
                template.ParameterDescriptors, template.DescriptorProvider, template.ServiceProvider)
        {
            PresentationFactory = template.PresentationFactory;
            Cursor = template.Cursor;
        }

        public IControlDescriptor[] ControlDescriptors { get; }

        /// <summary>
        /// The descriptors of the parameters the controls show, by their names; null for controls
        /// that show no parameter.
        /// </summary>
        public IDictionary<ToolParameterName, IParameterDescriptor> ParameterDescriptors { get; }

        public IDescriptorProvider DescriptorProvider { get; }

        public IServiceProvider ServiceProvider { get; }

        public PresentationFactory PresentationFactory { get; }

        /// <summary>
        /// The cursor of the designer while the item is being placed; null keeps the designer's.
        /// </summary>
        public Cursor Cursor { get; }
    }
}
