namespace Obtanix.ToolKit.Tool
{
    public partial class NavigationButtonDescriptor
    {
        /// <summary>
        /// Takes over the other button's page per view (a copy of this button made for a drag keeps
        /// the mappings fixed for the view it was dropped in).
        /// </summary>
        public void CopyViewToPageGuidMappingFrom(NavigationButtonDescriptor other)
        {
            if (other == null)
            {
                return;
            }
            _viewToPageGuidMappings.Clear();
            foreach (var mapping in other._viewToPageGuidMappings)
            {
                _viewToPageGuidMappings[mapping.Key] = mapping.Value;
            }
            SignalPropertyChanged(nameof(ViewToPageGuidMappings));
        }
    }
}
