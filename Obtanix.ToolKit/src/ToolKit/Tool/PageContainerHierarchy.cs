/*
 * Finds where a page container sits in a nested tree of container collections and renders its
 * ancestor path as text. A depth-first search builds a stack with the top-level ancestor at the
 * bottom and the container itself on top. ToString unwinds that stack into names joined by the
 * delimiter.
 */
using System.Collections.Generic;

namespace Obtanix.ToolKit.Tool
{
  public class PageContainerHierarchy
  {
    public const char NameDelimiter = '|';

    public PageContainerHierarchy(IPageContainerCollection pageContainers)
    {
      PageContainers = pageContainers;
    }

    public IPageContainerCollection PageContainers { get; }

    public Stack<IPageContainer> GetParentHierarchy(IPageContainer pageContainer)
    {
      var hierarchy = new Stack<IPageContainer>();
      if (!GetParentHierarchy(pageContainer, PageContainers, ref hierarchy))
      {
        // An unfound container yields an empty stack.
        return new Stack<IPageContainer>();
      }

      return hierarchy;
    }

    private bool GetParentHierarchy(IPageContainer pageContainer, IPageContainerCollection pageContainers, ref Stack<IPageContainer> hierarchy)
    {
      // Depth-first search: a container with children is pushed tentatively and popped again when
      // its subtree lacks the target. Matching uses ==, which on interface types compares
      // references.
      foreach (var container in pageContainers)
      {
        if (container == pageContainer)
        {
          hierarchy.Push(container);
          return true;
        }

        if (container.PageContainers.Count > 0)
        {
          hierarchy.Push(container);
          if (GetParentHierarchy(pageContainer, container.PageContainers, ref hierarchy))
          {
            return true;
          }

          hierarchy.Pop();
        }
      }

      return false;
    }

    public string ToString(IPageContainer pageContainer)
    {
      var hierarchy = GetParentHierarchy(pageContainer);
      var hierarchyString = string.Empty;
      while (hierarchy.Count > 0)
      {
        var container = hierarchy.Pop();
        // Popping from the target downward prepends each name: Root > Group > Page gives "Page |
        // ", then "Group | Page | ", then "Root | Group | Page | ".
        hierarchyString = string.Format("{0} {1} {2}", container.Name, NameDelimiter, hierarchyString);
      }

      // Trimming removes the trailing " | " left after the first name prepended, and an unfound
      // container gives an empty string.
      return hierarchyString.TrimEnd(' ', NameDelimiter);
    }
  }
}
