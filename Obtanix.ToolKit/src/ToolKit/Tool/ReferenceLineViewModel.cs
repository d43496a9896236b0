/*
 * Wraps one reference line for display. The line and its collaborators go to the double-value base
 * view model, and a typed reference is kept to expose the line and its color.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool
{
    public class ReferenceLineViewModel : DoubleValueSourceViewModel
    {
        private readonly Obtanix.ToolKit.Tool.ReferenceLine.ReferenceLine _referenceLine;

        public ReferenceLineViewModel(ReferenceLine.ReferenceLine referenceLine, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction)
            : base(referenceLine, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            _referenceLine = referenceLine;
        }

        public ReferenceLine.ReferenceLine ReferenceLine
        {
            get
            {
                return _referenceLine;
            }
        }

        public SerializableColor Color
        {
            get
            {
                // The color is read from the reference line on every get and is not cached.
                return _referenceLine.ReferenceLineColor;
            }
        }
    }
}
