// Stand-in for the HtmlGenerator library (outside code, not served by any registry): only the members that
// Obtanix.DataExporter calls. An element holds its attributes, its child elements and raw inner text
// (the callers escape what needs escaping) and serializes itself as HTML.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace HtmlGenerator
{
    public class HtmlElement
    {
        private readonly List<HtmlAttribute> _attributes = new List<HtmlAttribute>();
        private readonly List<HtmlElement> _children = new List<HtmlElement>();
        private readonly bool _isVoid;

        public HtmlElement(string tagName) : this(tagName, false)
        {
        }

        protected HtmlElement(string tagName, bool isVoid)
        {
            TagName = tagName;
            _isVoid = isVoid;
        }

        public string TagName { get; }

        public HtmlText InnerText { get; set; }

        public IEnumerable<HtmlElement> Elements => _children;

        public HtmlElement LastElement => _children.LastOrDefault();

        public void Add(HtmlElement element)
        {
            _children.Add(element);
        }

        /// <summary>An attribute of the same name is replaced.</summary>
        public void SetAttribute(HtmlAttribute attribute)
        {
            _attributes.RemoveAll(a => a.Name == attribute.Name);
            _attributes.Add(attribute);
        }

        public string Serialize()
        {
            var builder = new StringBuilder();
            Serialize(builder, 0);
            return builder.ToString();
        }

        internal virtual void Serialize(StringBuilder builder, int depth)
        {
            builder.Append(' ', depth * 2).Append('<').Append(TagName);
            foreach (var attribute in _attributes)
                builder.Append(' ').Append(attribute);
            builder.Append('>');
            if (_isVoid)
            {
                builder.AppendLine();
                return;
            }
            if (InnerText != null)
                builder.Append(InnerText);
            if (_children.Count > 0)
            {
                builder.AppendLine();
                foreach (var child in _children)
                    child.Serialize(builder, depth + 1);
                builder.Append(' ', depth * 2);
            }
            builder.Append("</").Append(TagName).AppendLine(">");
        }
    }
}
