using System.Linq;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    public partial class ToolDocument
    {
        /// <summary>
        /// Walks the tool for a renderer: the tool itself, then each view and, depth first, every
        /// node under it, each node rendering itself and its children following between
        /// BeginChildren and EndChildren.
        /// </summary>
        public void Render(IGraphRenderer renderer)
        {
            renderer.RenderToolDocument(ToolName, Version, Description, HelpFileName, HideHomePage, ShowPropertiesOnHomePage);
            renderer.BeginChildren();
            foreach (var view in AllViews)
            {
                Render(view, renderer);
            }
            renderer.EndChildren();
        }

        private static void Render(Node node, IGraphRenderer renderer)
        {
            node.Specify(renderer);
            var children = node.Children.OfType<Node>().ToList();
            if (children.Count == 0)
            {
                return;
            }
            renderer.BeginChildren();
            foreach (var child in children)
            {
                Render(child, renderer);
            }
            renderer.EndChildren();
        }
    }
}
