/*
 * Tree view model for one data log source that also acts as a drag source for the parameters it
 * lists.
 */
using System.Collections.Generic;
using GongSolutions.Wpf.DragDrop;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolOptions;

namespace Obtanix.ToolKitWpf.Controls
{
    public class DataLogParameterTreeViewModel : SearchableParameterTreeViewModel, IDragSource
    {
        public DataLogParameterTreeViewModel(IEnumerable<IParameterDescriptor> parameterDescriptors, DataLogSource dataLogSource)
            : base(parameterDescriptors)
        {
            DataLogSource = dataLogSource;
        }

        public DataLogSource DataLogSource { get; }

        public override void StartDrag(IDragInfo dragInfo)
        {
            // The drag data is this whole view model rather than the descriptors, so a drop target
            // reads the selection and DataLogSource from it.
            dragInfo.Effects = System.Windows.DragDropEffects.Copy;
            dragInfo.Data = this;
        }

    }
}
