using System;
using Obtanix.Sid;

namespace Obtanix.ToolKit.SidSelection
{
    /// <summary>
    /// The dialog choosing the SID a new tool is made for: the specifications found in the SID
    /// file folders (shown through SidSpecSelectorPropertiesViewModel) and the SID chosen.
    /// </summary>
    public class SidSpecSelectorViewModel : IDisposable
    {
        public SidSpecSelectorViewModel(IServiceProvider serviceProvider)
        {
            SidSpecSelectorPropertiesViewModel = new SidSpecSelectorPropertiesViewModel(serviceProvider);
        }

        public SidSpecSelectorPropertiesViewModel SidSpecSelectorPropertiesViewModel { get; }

        /// <summary>
        /// What the user is asked to choose the SID for; the dialog shows it.
        /// </summary>
        public string Message
        {
            get { return SidSpecSelectorPropertiesViewModel.Message; }
            set { SidSpecSelectorPropertiesViewModel.Message = value; }
        }

        /// <summary>
        /// The SID chosen; null if none could be opened.
        /// </summary>
        public ISidDocument SidDocument => SidSpecSelectorPropertiesViewModel.SidDocument;

        public void Dispose()
        {
            SidSpecSelectorPropertiesViewModel.SetUserInteraction(null);
        }
    }
}
