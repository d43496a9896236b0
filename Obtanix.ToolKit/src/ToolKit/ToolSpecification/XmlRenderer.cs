using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Obtanix.ToolKit.Tool;
using Obtanix.Localize;

namespace Obtanix.ToolKit.ToolSpecification
{
    /// <summary>
    /// Builds nodes and attributes into a <see cref="System.Xml.XmlDocument"/>
    /// </summary>
    internal class XmlRenderer
    {
        /// <summary>
        /// Used only to pick the number format for sizes and points; versions below 3 write them as
        /// whole numbers.
        /// </summary>
        private readonly int _schemaVersion;
        protected XmlDocument _doc;
        private const string NullString = "";
        /// <summary>
        /// Callers push a node before adding children and pop it afterwards, so pushes and pops
        /// must stay balanced.
        /// </summary>
        private Stack<XmlNode> _usedNodesStack = new Stack<XmlNode>();

        /// <summary>
        /// Gets the <see cref="XmlNode"/> on top of the node stack, or null if there is none.
        /// </summary>
        protected XmlNode CurrentNode
        {
            get
            {
                // An empty stack yields null rather than throwing, so AddNode with nothing pushed
                // fails on the null node instead.
                if (_usedNodesStack.Count == 0)
                {
                    return null;
                }
                return _usedNodesStack.Peek();
            }
        }

        public XmlRenderer(XmlDocument targetDoc, int schemaVersion)
        {
            _doc = targetDoc;
            _schemaVersion = schemaVersion;
        }

        /// <summary>
        /// Sets the Current <see cref="XmlNode"/> to <paramref name="node"/>
        /// </summary>
        /// <param name="node"><see cref="XmlNode"/> to add</param>
        protected void PushNode(XmlNode node)
        {
            _usedNodesStack.Push(node);
        }

        /// <summary>
        /// Removes Current <see cref="XmlNode"/> and restore previous <see cref="XmlNode"/>
        /// </summary>
        protected void PopNode()
        {
            if (_usedNodesStack.Count == 0)
            {
                // Popping an empty stack means a push was skipped or a pop was doubled, so it is
                // reported as a navigation error.
                throw new InvalidXmlRendererNavigationException("There is no node to pop. Make sure you have a corresponding push action");
            }
            _usedNodesStack.Pop();
        }

        /// <summary>
        /// Adds a new <see cref="XmlNode"/> to <see cref="_doc"/> to CurrentNode if one exists
        /// </summary>
        /// <param name="nodeTag">Tag for the new <see cref="XmlNode"/></param>
        protected XmlNode AddNode(string nodeTag)
        {
            // Requires a pushed node; the new element is attached under CurrentNode but does not
            // become current until pushed.
            var node = _doc.CreateElement(nodeTag);
            CurrentNode.AppendChild(node);
            return node;
        }

        /// <summary>
        /// Adds a new <see cref="XmlNode"/> with a specified Name and Value to <see cref="_doc"/> 
        /// </summary>
        /// <param name="nodeTag">Tag for the new <see cref="XmlNode"/></param>
        /// <param name="attrName">Name for the new <see cref="XmlNode"/></param>
        /// <param name="attrValue">Value for the new <see cref="XmlNode"/></param>
        protected XmlNode AddNode(string nodeTag, string attrName, Object attrValue)
        {
            var node = AddNode(nodeTag);
            AddAttribute(node, attrName, attrValue);
            return node;
        }

        protected XmlNode AddNode(string nodeTag, string attrName, Object attrValue, string attrName2, Object attrValue2)
        {
            var node = AddNode(nodeTag, attrName, attrValue);
            AddAttribute(node, attrName2, attrValue2);
            return node;
        }

        /// <summary>
        /// Adds a new <see cref="XmlNode"/> with a specified Name and Value to <see cref="_doc"/> one one level deeper in Node Tree 
        /// </summary>
        /// <param name="node"><see cref="XmlNode"/> to attach new attribut node to.</param>
        /// <param name="attrName">Name for the new <see cref="XmlNode"/></param>
        /// <param name="attrValue">Value for the new <see cref="XmlNode"/></param>
        protected void AddAttribute(XmlNode node, string attrName, Object attrValue)
        {
            XmlAttribute attr = _doc.CreateAttribute(attrName);
            // Every value goes through ToString so numbers and booleans use invariant formatting
            // regardless of machine culture.
            attr.InnerText = ToString(attrValue);
            node.Attributes.Append(attr);
        }

        /// <summary>
        /// Converts the object into Xml string
        /// </summary>
        /// <remarks>Null is converted to an empty string, all numbers are converted to an invariant string, 
        /// all strings are escaped so that the Xml is valid.</remarks>
        private string ToString(Object obj)
        {
            if (obj == null)
            {
                // A null value still writes the attribute, with an empty value, rather than
                // leaving it out.
                return NullString;
            }

            LocalizedString localizedString = obj as LocalizedString;
            if (localizedString != null)
            {
                // Only the default text is written, so the document does not depend on the active
                // language.
                return localizedString.DefaultText;
            }

            if (obj is bool)
            {
                // Invariant bool text is "True" or "False"; lowering gives "true" and "false", the
                // lexical form XML schema booleans accept.
                return Convert.ToString(obj, CultureInfo.InvariantCulture).ToLower();
            }

            if (obj is SerializableSize)
            {
                // pre-schema version 3 used integer representations of size and point
                var size = (SerializableSize)obj;
                // "F0" rounds to whole numbers for schema versions 1 and 2, while "F" keeps the
                // fixed-point decimals later schemas expect.
                return size.ToString(_schemaVersion < 3 ? "F0" : "F", CultureInfo.InvariantCulture);
            }

            if (obj is SerializablePoint)
            {
                // pre-schema version 3 used integer representations of size and point
                var point = (SerializablePoint)obj;
                return point.ToString(_schemaVersion < 3 ? "F0" : "F", CultureInfo.InvariantCulture);
            }

            // Any other type falls back to invariant conversion, so decimal separators are always
            // a dot.
            return Convert.ToString(obj, CultureInfo.InvariantCulture);
        }
    }
}
