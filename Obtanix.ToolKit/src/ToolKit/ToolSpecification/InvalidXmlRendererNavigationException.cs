using System;

namespace Obtanix.ToolKit.ToolSpecification
{
    /// <summary>
    /// Thrown when the renderer is asked to leave a level of the document that it never entered,
    /// that is when pushes and pops of the current node do not pair up.
    /// </summary>
    public class InvalidXmlRendererNavigationException : Exception
    {
        public InvalidXmlRendererNavigationException(string message)
            : base(message)
        {
        }
    }
}
