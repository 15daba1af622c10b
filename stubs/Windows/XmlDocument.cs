// Stand-in for Windows.Data.Xml.Dom (XmlDocument and the node, node list and attribute map views
// that the toast code reads), which has no net48 package here. The framework's System.Xml parses
// and writes the markup underneath.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Windows.Data.Xml.Dom
{
    /// <summary>
    /// A node of a document: the document itself, an element, an attribute or text.
    /// </summary>
    public interface IXmlNode
    {
        /// <summary>
        /// The element's attributes; null for nodes that have none (the document, text).
        /// </summary>
        XmlNamedNodeMap Attributes { get; }

        XmlNodeList ChildNodes { get; }

        /// <summary>
        /// The text of the node and its descendants, unescaped (an attribute gives its value).
        /// </summary>
        string InnerText { get; }

        /// <summary>
        /// The node's markup.
        /// </summary>
        string GetXml();
    }

    public sealed class XmlDocument : IXmlNode
    {
        private readonly System.Xml.XmlDocument document = new System.Xml.XmlDocument();

        /// <summary>
        /// Parses the markup into this document; malformed markup throws. Whitespace between
        /// elements is not kept, so the root element is the first child.
        /// </summary>
        public void LoadXml(string xml)
        {
            document.LoadXml(xml);
        }

        public XmlNamedNodeMap Attributes => null;

        public XmlNodeList ChildNodes => new XmlNodeList(document.ChildNodes);

        public string InnerText => document.InnerText;

        public string GetXml() => document.OuterXml;
    }

    /// <summary>
    /// An element, attribute or text node of a loaded document.
    /// </summary>
    internal sealed class XmlNode : IXmlNode
    {
        private readonly System.Xml.XmlNode node;

        internal XmlNode(System.Xml.XmlNode node)
        {
            this.node = node;
        }

        public XmlNamedNodeMap Attributes => node.Attributes == null ? null : new XmlNamedNodeMap(node.Attributes);

        public XmlNodeList ChildNodes => new XmlNodeList(node.ChildNodes);

        public string InnerText => node.InnerText;

        public string GetXml() => node.OuterXml;
    }

    /// <summary>
    /// The children of a node, in document order.
    /// </summary>
    public sealed class XmlNodeList : IReadOnlyList<IXmlNode>
    {
        private readonly System.Xml.XmlNodeList nodes;

        internal XmlNodeList(System.Xml.XmlNodeList nodes)
        {
            this.nodes = nodes;
        }

        public int Count => nodes.Count;

        public IXmlNode this[int index] => index >= 0 && index < nodes.Count ? new XmlNode(nodes[index]) : throw new ArgumentOutOfRangeException(nameof(index));

        public IEnumerator<IXmlNode> GetEnumerator()
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                yield return new XmlNode(nodes[i]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The attributes of an element, in document order and by name.
    /// </summary>
    public sealed class XmlNamedNodeMap : IReadOnlyList<IXmlNode>
    {
        private readonly System.Xml.XmlAttributeCollection attributes;

        internal XmlNamedNodeMap(System.Xml.XmlAttributeCollection attributes)
        {
            this.attributes = attributes;
        }

        public int Count => attributes.Count;

        public IXmlNode this[int index] => index >= 0 && index < attributes.Count ? new XmlNode(attributes[index]) : throw new ArgumentOutOfRangeException(nameof(index));

        /// <summary>
        /// The attribute with this name, or null when the element has none.
        /// </summary>
        public IXmlNode GetNamedItem(string name)
        {
            var attribute = attributes[name];
            return attribute == null ? null : new XmlNode(attribute);
        }

        public IEnumerator<IXmlNode> GetEnumerator()
        {
            for (int i = 0; i < attributes.Count; i++)
            {
                yield return new XmlNode(attributes[i]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
