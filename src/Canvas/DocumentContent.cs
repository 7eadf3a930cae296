using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using ProspectDirector.Core.Canvas.Common;
using ProspectDirector.Core.Canvas.Forms;

namespace ProspectDirector.Core.Canvas
{
    /// <summary>
    /// A canvas document: a root &lt;DocumentContent&gt; with an optional Hash attribute and one child per
    /// element, named by the element's class, whose XML attributes are the element's Attributes.
    /// </summary>
    public sealed class DocumentContent
    {
        public String Hash { get; set; }

        public List<Element> Elements { get; } = new List<Element>();

        public static DocumentContent FromXML(String xml)
        {
            var root = XElement.Parse(xml);
            var content = new DocumentContent { Hash = (String)root.Attribute("Hash") };
            foreach (var child in root.Elements())
            {
                var element = CreateElement(child.Name.LocalName);
                foreach (var attr in child.Attributes())
                {
                    element.Attributes[attr.Name.LocalName] = attr.Value;
                }
                content.Elements.Add(element);
            }
            return content;
        }

        /// <summary>
        /// Writes without indentation, so that FromXML and ToXML give back the text that ToXML wrote.
        /// </summary>
        public static String ToXML(DocumentContent content)
        {
            var root = new XElement("DocumentContent",
                content.Hash == null ? null : new XAttribute("Hash", content.Hash),
                content.Elements.Select(e => new XElement(e.GetType().Name,
                    e.Attributes.Where(a => a.Value != null).Select(a => new XAttribute(a.Key, a.Value)))));
            return root.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Sets Hash to the SHA-256, in hex, of the document written without its Hash.
        /// </summary>
        public void UpdateHash()
        {
            Hash = null;
            Hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(ToXML(this))));
        }

        private static Element CreateElement(String name)
        {
            switch (name)
            {
                case "Element": return new Element();
                case "ImageButtonElement": return new ImageButtonElement();
                case "MarkupElement": return new MarkupElement();
                case "TextElement": return new TextElement();
                case "FormField": return new FormField();
                default: throw new FormatException("Unknown canvas element: " + name);
            }
        }
    }
}
