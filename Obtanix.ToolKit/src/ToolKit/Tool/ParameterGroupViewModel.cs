/*
 * Exposes a ParameterGroupDescriptor's title, separator flag and search highlight to the view, on
 * top of the ContainerViewModel base. Apart from the base class's own state, the values are read
 * live from the descriptor, and a change to the descriptor's HighlightedProperty is re-signalled
 * as a change to HighlightedTitleText.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool.UndoRedo;

namespace Obtanix.ToolKit.Tool
{
    public class ParameterGroupViewModel : ContainerViewModel 
    {
        private readonly ParameterGroupDescriptor _descriptor;
        
        public ParameterGroupViewModel(ParameterGroupDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, System.IServiceProvider serviceProvider) 
            : base (descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            this._descriptor = descriptor;
        }

        public LocalizedString Title
        {
            get { return this._descriptor.Title; }
        }

        public MatchCollection HighlightedTitleText
        {
            // Gives the search matches only while the highlighted property is the title, and null
            // otherwise, so the view can treat null as no highlight.
            get { return _descriptor.HighlightedProperty != null && _descriptor.HighlightedProperty.PropertyName == nameof(Title) ? _descriptor.HighlightedProperty.MatchingTextValues : null; }
        }
        public bool ShowRightSeparator
        {
            get { return this._descriptor.ShowRightSeparator; }
        }


        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            // HighlightedTitleText is derived, so it needs its own notification when the
            // descriptor's highlight changes.
            if (e.PropertyName == nameof(ParameterGroupDescriptor.HighlightedProperty))
            {
                SignalPropertyChanged(nameof(HighlightedTitleText));
            }
        }

    }
}
