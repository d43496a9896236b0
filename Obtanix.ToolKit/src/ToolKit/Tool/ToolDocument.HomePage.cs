using System.Linq;
using Newtonsoft.Json;

namespace Obtanix.ToolKit.Tool
{
    public partial class ToolDocument
    {
        [JsonProperty("ToolHomePage")]
        private ToolHomePage _toolHomePage;

        /// <summary>
        /// The tool's home page: its labels, images, run and help buttons and, when the tool
        /// properties ask for it, the tool-properties panel. A tool without one gets one on first
        /// use. It is kept with the tool, outside its views, and put first in the online views
        /// while they show it.
        /// </summary>
        public ToolHomePage ToolHomePage
        {
            get
            {
                if (_toolHomePage == null)
                {
                    _toolHomePage = new ToolHomePage(_toolProperties);
                }
                return _toolHomePage;
            }
        }

        /// <summary>
        /// Puts the home page first in every online view that does not show it yet.
        /// </summary>
        public void IncludeHomePageInOnlineViews()
        {
            foreach (var view in _onlineViews.Where(view => !view.Children.Contains(ToolHomePage)))
            {
                view.InsertChild(ToolHomePage, 0);
            }
        }

        /// <summary>
        /// Takes the home page out of the online views.
        /// </summary>
        public void ExcludeHomePageFromOnlineViews()
        {
            foreach (var view in _onlineViews)
            {
                view.RemoveChild(ToolHomePage);
            }
        }
    }
}
