// Stand-in for the HtmlGenerator library (outside code, not served by any registry): attributes and the
// factories for the tags and attributes Obtanix.DataExporter uses; each call gives a new object.
using System.Net;

namespace HtmlGenerator
{
    public class HtmlAttribute
    {
        public HtmlAttribute(string name, string value = null)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; private set; }

        public void SetValue(string value)
        {
            Value = value;
        }

        public override string ToString() => Value == null ? Name : Name + "=\"" + WebUtility.HtmlEncode(Value) + "\"";
    }

    public static class Tag
    {
        public static HtmlElement Div => new HtmlElement("div");
        public static HtmlElement H1 => new HtmlElement("h1");
        public static HtmlElement H2 => new HtmlElement("h2");
        public static HtmlElement H3 => new HtmlElement("h3");
        public static HtmlElement P => new HtmlElement("p");
        public static HtmlElement Table => new HtmlElement("table");
        public static HtmlElement Td => new HtmlElement("td");
        public static HtmlElement Tr => new HtmlElement("tr");
    }

    public static class Attribute
    {
        public static HtmlAttribute Align => new HtmlAttribute("align");
        public static HtmlAttribute BgColor(string value) => new HtmlAttribute("bgcolor", value);
        public static HtmlAttribute Border(string value) => new HtmlAttribute("border", value);
        public static HtmlAttribute CellPadding(string value) => new HtmlAttribute("cellpadding", value);
        public static HtmlAttribute CellSpacing(string value) => new HtmlAttribute("cellspacing", value);
        public static HtmlAttribute Class(string value) => new HtmlAttribute("class", value);
        public static HtmlAttribute ColSpan(string value) => new HtmlAttribute("colspan", value);
        public static HtmlAttribute Content(string value) => new HtmlAttribute("content", value);
        public static HtmlAttribute Lang(string value) => new HtmlAttribute("lang", value);
        public static HtmlAttribute RowSpan(string value) => new HtmlAttribute("rowspan", value);
        public static HtmlAttribute Width(string value) => new HtmlAttribute("width", value);
    }

    public static class HtmlElementExtensions
    {
        public static T WithAttribute<T>(this T element, HtmlAttribute attribute) where T : HtmlElement
        {
            element.SetAttribute(attribute);
            return element;
        }

        public static T WithClass<T>(this T element, string className) where T : HtmlElement
            => element.WithAttribute(Attribute.Class(className));

        public static T WithStyle<T>(this T element, string style) where T : HtmlElement
            => element.WithAttribute(new HtmlAttribute("style", style));

        public static T WithInnerText<T>(this T element, HtmlText text) where T : HtmlElement
        {
            element.InnerText = text;
            return element;
        }

        public static T WithChild<T>(this T element, HtmlElement child) where T : HtmlElement
        {
            element.Add(child);
            return element;
        }
    }
}
