// Stand-in for the HtmlGenerator library (outside code, not served by any registry): the document, its
// doctype, and the meta and style elements of its head.
using System.Text;

namespace HtmlGenerator
{
    public class HtmlDocument : HtmlElement
    {
        public HtmlDocument() : base("html")
        {
        }

        public HtmlDoctype Doctype { get; set; }

        public HtmlElement Head { get; private set; }

        public HtmlElement Body { get; private set; }

        public void AddHead()
        {
            Head = new HtmlElement("head");
            Add(Head);
        }

        public void AddBody()
        {
            Body = new HtmlElement("body");
            Add(Body);
        }

        internal override void Serialize(StringBuilder builder, int depth)
        {
            if (Doctype != null)
                builder.AppendLine(Doctype.ToString());
            base.Serialize(builder, depth);
        }
    }

    public class HtmlDoctype
    {
        private readonly string _value;

        public HtmlDoctype(string value)
        {
            _value = value;
        }

        public override string ToString() => "<!" + _value + ">";
    }

    public class HtmlMetaElement : HtmlElement
    {
        public HtmlMetaElement() : base("meta", true)
        {
        }
    }

    public class HtmlStyleElement : HtmlElement
    {
        public HtmlStyleElement() : base("style")
        {
        }
    }

    /// <summary>Text written into an element as it is given.</summary>
    public class HtmlText
    {
        private readonly string _text;

        public HtmlText(string text)
        {
            _text = text;
        }

        public static implicit operator HtmlText(string text) => new HtmlText(text);

        public override string ToString() => _text;
    }
}
