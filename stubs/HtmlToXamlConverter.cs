// Stand-in for the outside HTML-to-XAML converter that the detail panel calls, which no registry
// serves. HtmlAgilityPack parses the HTML; this writes paragraphs, line breaks, bold, italic and
// underline as a FlowDocument (or a Section) of the WPF presentation namespace, the text escaped.
namespace HTMLConverter
{
    using System;
    using System.IO;
    using System.Xml;
    using HtmlAgilityPack;

    public static class HtmlToXamlConverter
    {
        private const string sc_xamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly string[] sc_blockTags = { "html", "body", "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "ul", "ol", "li", "table", "tbody", "tr", "blockquote", "pre" };

        public static string ConvertHtmlToXaml(string htmlString, bool asFlowDocument)
        {
            HtmlDocument html = new HtmlDocument();
            html.LoadHtml(htmlString);
            StringWriter text = new StringWriter();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            using (XmlWriter xaml = XmlWriter.Create(text, settings))
            {
                xaml.WriteStartElement(asFlowDocument ? "FlowDocument" : "Section", sc_xamlNamespace);
                WriteBlocks(xaml, html.DocumentNode);
                xaml.WriteEndElement();
            }
            return text.ToString();
        }

        /// <summary>
        /// Writes each block child as a paragraph, and the runs of inline children between them
        /// as paragraphs of their own.
        /// </summary>
        private static void WriteBlocks(XmlWriter xaml, HtmlNode parent)
        {
            bool isParagraphOpen = false;
            foreach (HtmlNode node in parent.ChildNodes)
            {
                bool isBlock = IsBlock(node);
                if (isParagraphOpen && isBlock)
                {
                    xaml.WriteEndElement();
                    isParagraphOpen = false;
                }
                // In this stub, lists and tables only recurse into their items, so each item or
                // row becomes a plain paragraph; the WPF SDK sample converter that it stands in
                // for builds List and Table elements.
                if (isBlock && node.SelectSingleNode(".//p|.//div|.//li|.//tr") != null)
                {
                    WriteBlocks(xaml, node);
                    continue;
                }
                if (!isParagraphOpen && node.NodeType == HtmlNodeType.Text && node.InnerText.Trim() == string.Empty)
                {
                    continue;
                }
                if (!isParagraphOpen)
                {
                    xaml.WriteStartElement("Paragraph", sc_xamlNamespace);
                    isParagraphOpen = true;
                }
                if (isBlock)
                {
                    WriteInlines(xaml, node);
                    xaml.WriteEndElement();
                    isParagraphOpen = false;
                }
                else
                {
                    WriteInline(xaml, node);
                }
            }
            if (isParagraphOpen)
            {
                xaml.WriteEndElement();
            }
        }

        private static void WriteInlines(XmlWriter xaml, HtmlNode parent)
        {
            foreach (HtmlNode node in parent.ChildNodes)
            {
                WriteInline(xaml, node);
            }
        }

        private static void WriteInline(XmlWriter xaml, HtmlNode node)
        {
            if (node.NodeType == HtmlNodeType.Text)
            {
                xaml.WriteString(HtmlEntity.DeEntitize(((HtmlTextNode)node).Text));
                return;
            }
            if (node.NodeType != HtmlNodeType.Element || node.Name == "script" || node.Name == "style" || node.Name == "head")
            {
                return;
            }
            switch (node.Name)
            {
                case "br":
                    xaml.WriteElementString("LineBreak", sc_xamlNamespace, null);
                    return;
                case "b":
                case "strong":
                    xaml.WriteStartElement("Bold", sc_xamlNamespace);
                    break;
                case "i":
                case "em":
                    xaml.WriteStartElement("Italic", sc_xamlNamespace);
                    break;
                case "u":
                    xaml.WriteStartElement("Underline", sc_xamlNamespace);
                    break;
                default:
                    // Any other element, links included, becomes a bare Span without attributes in
                    // this stub, while the WPF SDK sample converter makes links into Hyperlink
                    // elements and carries over styles such as fonts and colours.
                    xaml.WriteStartElement("Span", sc_xamlNamespace);
                    break;
            }
            WriteInlines(xaml, node);
            xaml.WriteEndElement();
        }

        private static bool IsBlock(HtmlNode node)
        {
            return node.NodeType == HtmlNodeType.Element && Array.IndexOf(sc_blockTags, node.Name) >= 0;
        }
    }
}
