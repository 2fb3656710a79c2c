/*
 * Reads and writes XFDF annotation markup for PDF pages. The readers choose one annotation kind by
 * a raw substring check (underline, then text, else highlight), find it under the xfdf-namespaced
 * annots node, and take its color, rect corners or contents. The builders concatenate a full XFDF
 * document around a model's fields, escaping free text through EscapeXml and stamping a fresh
 * four-digit object number from GenerateObjNumber. HexToColor and GeneratePdfAnnotationId stand
 * alone.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using WinOfflineReader.Model;

namespace WinOfflineReader.Utils
{
    public class XfdfParser
    {
        /// <summary>
        /// Null input or no match returns null; with several matches the loop overwrites, so the
        /// last element's color wins.
        /// </summary>
        public string GetColorFromXfdf(string xfdf)
        {
           string highlightColor = null;
            if (xfdf != null)
            {
                var doc = XDocument.Load(new System.IO.StringReader(xfdf));
                // The test runs on raw text, so "<underline" anywhere makes the whole document
                // read as underline even if it also holds highlights.
                string nodeInner = "highlight";
                if (xfdf.Contains("<underline"))
                {
                    nodeInner = "underline";
                }
                else if (xfdf.Contains("<text"))
                {
                    nodeInner = "text";
                }
                // Without an annots child, Element returns null and the chained Elements call
                // throws, which this method does not catch.
                var elements = doc.Root.Element(XName.Get("annots", "http://ns.adobe.com/xfdf/"))
                .Elements(XName.Get(nodeInner, "http://ns.adobe.com/xfdf/"));

                foreach (var element in elements)
                {
                        highlightColor = element.Attribute("color").Value;
                }
            }
            return highlightColor;
        }
        /// <summary>
        /// Splits the last match's rect on commas, e.g. "10,20,110,40" gives four unparsed strings.
        /// Lookup failures inside the try leave the result null, but XDocument.Load sits outside it
        /// and still throws on malformed text.
        /// </summary>
        public string[] GetCoordinates(string xfdf)
        {
            string coords = null;
            string[] result = null;
            if(xfdf != null)
            {
                    var doc = XDocument.Load(new System.IO.StringReader(xfdf));
                string nodeInner = "highlight";
                if (xfdf.Contains("<underline"))
                {
                    nodeInner = "underline";
                }
                else if (xfdf.Contains("<text"))
                {
                    nodeInner = "text";
                }
                try
                {
                    var elements = doc.Root.Element(XName.Get("annots", "http://ns.adobe.com/xfdf/"))
                    .Elements(XName.Get(nodeInner, "http://ns.adobe.com/xfdf/"));
                    foreach (var element in elements)
                    {
                        coords = element.Attribute("rect").Value;
                    }
                }catch(Exception ex) { }
                
                if (coords != null)
                {
                    result = coords.Split(',');
                 }
            }
            return result;
        }
        /// <summary>
        /// A color_code of "underline" switches the element to underline and is also written as its
        /// color. rect is X1,Y1,X2,Y2 and apref is anchored at X1,Y2. The object number changes on
        /// each call, so the same highlight yields different strings.
        /// </summary>
        public string GetHighlightXfdfString(PDFHighlight highlight, string annotationid, int pgNum)
        {
            string xfdfHighlightStr = null;
            string type = "highlight";
            string objNumber = GenerateObjNumber();
            if (highlight.color_code.Equals("underline"))
            {
                type = "underline";
            }
            xfdfHighlightStr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                "<xfdf xmlns=\"http://ns.adobe.com/xfdf/\" xml:space=\"preserve\">\n" +
                    "\t <annots>\n" +
                "\t\t<" + type + " style=\"solid\" width=\"1\" color=\"" + EscapeXml(highlight.color_code) + "\" opacity=\"1\" creationdate=\"D:17-08-21 12:11 GMT+5:30\" flags=\"print\" " +
                "date=\"D:17-08-21 12:11 GMT+5:30\" name=\"" + EscapeXml(annotationid) + "\" page=\"" + pgNum + "\" " +
                "coords=\"" + EscapeXml(highlight.XFDFCoordinates) + " \" rect =\"" + highlight.X1 + "," + highlight.Y1 + "," + highlight.X2 + "," + highlight.Y2 + "\">\n" +
                    "\t\t\t <contents> " + EscapeXml(highlight.selectedtext) + "  </contents>" +
                    "  <apref blend-mode=\"multiply\" y=\"" + highlight.Y2 + "\" x=\"" + highlight.X1 + "\" gennum=\"0\" objnum=\"" + objNumber + "\"/>\n" +
                    "\t\t</" + type + ">\n" +
                    "\t</annots>\n" +
                "\t <pdf-info import-version=\"3\" version =\"2\" xmlns=\"http://www.pdftron.com/pdfinfo\" />\n" +
                "</xfdf>";
            System.Console.WriteLine("PDF XFDF STRING ::\n" + xfdfHighlightStr);
            return xfdfHighlightStr;
        }
        /// <summary>
        /// The text element and its popup share the x1,y1,x2,y2 rect, but the text element's page
        /// comes from pageNumber while the popup's comes from note.PageNo.
        /// </summary>
        public string GetNoteXfdfString(PDFNoteModel note, string annotationid, int pageNumber, PDFHighlight highlight = null)
        {
            string objNumber = GenerateObjNumber();
            string xfdfHighlightStr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<xfdf xmlns=\"http://ns.adobe.com/xfdf/\" xml:space=\"preserve\">\n" +
            "\t<annots>\n" +
            "\t\t<text color=\"" + EscapeXml(note.note_color) + "\" opacity=\"1\" creationdate=\"D:20201021105158Z\" flags=\"print,nozoom,norotate\" date=\"D:20201021105231Z\" " +
            "name=\"" + EscapeXml(annotationid) + "\" icon=\"Comment\" page=\"" + pageNumber + "\" " +
            "coords=\"" + EscapeXml(note.XFDFCoordinates) + "\" rect=\"" + note.x1 + "," + note.y1 + "," + note.x2 + "," + note.y2 + "\">\n" +
            "\t\t\t<popup date=\"D:20201021105158Z\"" +
            " page=\"" + note.PageNo + "\"" +
            " rect=\"" + note.x1 + "," + note.y1 + "," + note.x2 + "," + note.y2 + "\" />\n" +
            "\t\t\t<contents>" + EscapeXml(note.note_description) + "</contents>\n" +
            "\t\t\t<apref y=\"" + note.y2 + "\"" +
                                " x=\"" + note.x1 + "\" " +
                                "gennum=\"0\" " +
                                "objnum=\"" + objNumber + "\" />\n" +
            "\t\t</text>\n" +
            "\t</annots>\n" +
            "\t<pdf-info version=\"2\" xmlns=\"http://www.pdftron.com/pdfinfo\" />\n" +
            "</xfdf>";
            System.Console.WriteLine("PDF Notes XFDF STRING ::\n" + xfdfHighlightStr);
            return xfdfHighlightStr;
        }

        /// <summary>
        /// SecurityElement.Escape replaces the five XML-special characters with entities; null
        /// stays null, which concatenation renders as an empty attribute.
        /// </summary>
        private static string EscapeXml(object value)
        {
            return value == null ? null : System.Security.SecurityElement.Escape(value.ToString());
        }

        /// <summary>
        /// Repeat yields the 37-character alphabet 36 times, each copy contributing one random
        /// character, so all 36 are kept.
        /// </summary>
        public string GeneratePdfAnnotationId()
        {
            Random random = new Random();
            const string chars = "0123456789abcdefghijklmnopqrstuvwxyz-";
            string id = new string(Enumerable.Repeat(chars, 36)
            .Select(s => s[random.Next(s.Length)]).Take(36).ToArray());
            return id;
        }

        /// <summary>
        /// Four random digits as text, leading zeros kept, e.g. "0371".
        /// </summary>
        public string GenerateObjNumber()
        {
            Random random = new Random();
            const string chars = "0123456789";
            string objNumber = new string(Enumerable.Repeat(chars, 4)
            .Select(s => s[random.Next(s.Length)]).Take(4).ToArray());
            return objNumber;
        }

        /// <summary>
        /// Returns the first contents child of the chosen kind, or an empty string for null input
        /// or none found.
        /// </summary>
        public string GetOldNoteContent(string xfdf)
        {
            string contents = "";
            if (xfdf!=null)
            {
                var doc = XDocument.Load(new System.IO.StringReader(xfdf));
                string nodeInner = "highlight";
                if(xfdf.Contains("<underline"))
                {
                    nodeInner = "underline";
                }else if (xfdf.Contains("<text"))
                {
                    nodeInner = "text";
                }
                var elements = doc.Root.Element(XName.Get("annots", "http://ns.adobe.com/xfdf/"))
                .Elements(XName.Get(nodeInner, "http://ns.adobe.com/xfdf/"))
                .Elements(XName.Get("contents", "http://ns.adobe.com/xfdf/")).ToList();
                if (elements != null && elements.Count>0)
                {
                    // Takes the element's full text value, with entities decoded.
                    contents = elements[0].Value;
                }
            }
             return contents;
        }
    
        /// <summary>
        /// "#FF8000" gives {255, 128, 0}. Every '#' is removed, only the first six remaining
        /// characters are read, and fewer than six make Substring throw.
        /// </summary>
        public int[] HexToColor(string hexString)
        {
            if (hexString.IndexOf('#') != -1)
                hexString = hexString.Replace("#", "");

            int red, green, blue = 0;

            red = int.Parse(hexString.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            green = int.Parse(hexString.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            blue = int.Parse(hexString.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            int[] colors = new int[] { red, green, blue };
            return colors;
        }

    }
}
