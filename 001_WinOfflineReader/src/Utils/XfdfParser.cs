/*
 * Reads and builds XFDF annotation XML in the Adobe XFDF namespace. The reading methods each parse
 * the whole string, choose one annotation element name by the same rule, and then read an
 * attribute or the contents from the children of annots. The building methods concatenate a
 * one-annotation XFDF document with fixed timestamps, the caller's annotation name and a random
 * object number from GenerateObjNumber. HexToColor turns a hex color string into RGB integers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WinOfflineReader.Model;

namespace WinOfflineReader.Utils
{
    public class XfdfParser
    {
        public string GetColorFromXfdf(string xfdf)
        {
            string color = null;

            if (xfdf != null)
            {
                XDocument doc = XDocument.Load(new StringReader(xfdf));
                // The element name is underline if any underline element exists below the root.
                // Otherwise it is text if the raw string contains "text" anywhere, including
                // attribute values or contents. Otherwise it stays highlight.
                string type = "highlight";

                if (doc.Root.Descendants(XName.Get("underline", "http://ns.adobe.com/xfdf/")).Any())
                {
                    type = "underline";
                }
                else if (xfdf.Contains("text"))
                {
                    type = "text";
                }
                IEnumerable<XElement> e =
                        doc.Root.Element(XName.Get("annots", "http://ns.adobe.com/xfdf/")).Elements(XName.Get(type, "http://ns.adobe.com/xfdf/"));
                                     
                // Each matching annotation overwrites color, so the last one wins; with no match,
                // null is returned.
                foreach (var m in e)
                {
                    color = m.Attribute("color").Value;
                }
            }
            return color;
        }
        public string[] GetCoordinates(string xfdf)
        {
            string coords = null;
            string[] split=null;

            if (xfdf != null)
            {
                XDocument doc = XDocument.Load(new StringReader(xfdf));
                string type = "highlight";

                if (doc.Root.Descendants(XName.Get("underline", "http://ns.adobe.com/xfdf/")).Any())
                {
                    type = "underline";
                }
                else if (xfdf.Contains("text"))
                {
                    type = "text";
                }
                IEnumerable<XElement> e =
                        doc.Root.Element(XName.Get("annots", "http://ns.adobe.com/xfdf/")).Elements(XName.Get(type, "http://ns.adobe.com/xfdf/"));

                foreach (var m in e)
                {
                    // As with color, the rect of the last matching element is kept.
                    coords = m.Attribute("rect").Value;
                }
                // The builders below write rect as X1,Y1,X2,Y2, so "10,20,110,40" splits into the
                // four unparsed strings "10", "20", "110" and "40".
                split = coords.Split(',');
            }
            return split;
        }
        public string GetHighlightXfdfString(PDFHighlight highlight, string annotationid, int pgNum)
        {
            string formattedString = null;
            string type = "highlight";
            string objnumber = GenerateObjNumber();
            // Only the exact color_code "underline" produces an underline element; any other value
            // gives a highlight. In both cases color_code is written unchanged into the color
            // attribute.
            if (highlight.color_code.Equals("underline"))
            {
                type = "underline";
            }
            // The apref child anchors at X1 and Y2 and carries a fresh four-digit object number.
            // The creationdate and date values are fixed strings, not the current time.
            formattedString = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
                              + "<xfdf xmlns=\"http://ns.adobe.com/xfdf/\" xml:space=\"preserve\">\n" +
                              "\t <annots>\n" +
                              "\t\t<" + type + " color=\"" + highlight.color_code + "\" opacity=\"1\" creationdate=\"D:20200724145641Z\" flags=\"print\" date=\"D:20200724145641Z\" name=\"" + annotationid + "\" page=\"" + pgNum.ToString() + "\" coords=\"" + highlight.XFDFCoordinates.ToString()+" \" rect =\""+highlight.X1 + "," + highlight.Y1 + "," + highlight.X2 + "," + highlight.Y2 +
                              "\">\n" +
                              "\t\t\t<apref blend-mode=\"multiply\" y=\"" + highlight.Y2 + "\" x=\"" + highlight.X1 + "\" gennum=\"0\" objnum=\"" + objnumber + "\"/>\n" +
                              "\t\t</" + type + ">\n" +
                              "\t</annots>\n" +
                              "\t<pdf-info version =\"2\" xmlns=\"http://www.pdftron.com/pdfinfo\" />\n" +
                              "</xfdf>";
            
            return formattedString;
        }

        public string GetNoteXfdfString(PDFNoteModel note, string annotationid, int pageNumber)
        {
            // The text element's page comes from pageNumber, but the nested popup's page comes
            // from note.PageNo, so the two differ if the caller passes a different number.
            string noteobjnumber = GenerateObjNumber();

            // Note text is placed into contents as escaped XML text.
            string formattedString = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                                    "<xfdf xmlns=\"http://ns.adobe.com/xfdf/\" xml:space=\"preserve\">\n" +
                                    "\t<annots>\n" +
                                    "\t\t<text color=\"" + note.note_color + "\" opacity=\"1\" creationdate=\"D:20201021105158Z\" flags=\"print,nozoom,norotate\" date=\"D:20201021105231Z\" name=\"" + annotationid + "\" icon=\"Comment\" page=\"" + pageNumber.ToString() + "\" rect=\"" + note.x1+","+ note.y1 + "," +note.x2 + "," + note.y2+"\">\n" +
                                    "\t\t\t<popup date=\"D:20201021105158Z\" page=\"" + note.PageNo + "\" rect=\"" + note.x1 + "," + note.y1 + "," + note.x2 + "," + note.y2 + "\" />\n" +
                                    "\t\t\t<contents>"+new XText(note.note_description ?? "").ToString()+"</contents>\n"+
                                    "\t\t\t<apref y=\""+note.y2+ "\" x=\"" + note.x1 + "\" gennum=\"0\" objnum=\"" + noteobjnumber + "\" />\n" +
                                    "\t\t</text>\n" +
                                    "\t</annots>\n" +
                                    "\t<pdf-info version=\"2\" xmlns=\"http://www.pdftron.com/pdfinfo\" />\n" +
                                    "</xfdf>";
            return formattedString;
        }
        public string GeneratePdfAnnotationId()
        {
            Random random = new Random();
            const string characters = "0123456789abcdefghijklmnopqrstuvwxyz-";
            // Repeat supplies the alphabet 36 times, and each copy yields one random pick. The
            // result is a 36-character string over digits, lowercase letters and hyphen.
            string id = new string(Enumerable.Repeat(characters, 36)
              .Select(c => c[random.Next(characters.Length)]).Take(36).ToArray());

            return id;
        }
        public string GenerateObjNumber()
        {
            Random random = new Random();
            const string characters = "0123456789";
            // Nine copies are offered, but Take(4) keeps only four, so the result is four decimal
            // digits that may start with zero, such as "0372".
            string id = new string(Enumerable.Repeat(characters, 9)
              .Select(c => c[random.Next(characters.Length)]).Take(4).ToArray());

            return id;
        }
        public string GetOldNoteContent(string xfdf)
        {
            // Stays empty when xfdf is null or no contents element is found.
            string notecontent = "";

            if (xfdf != null)
            {
                XDocument doc = XDocument.Load(new StringReader(xfdf));
                string type = "highlight";

                if (doc.Root.Descendants(XName.Get("underline", "http://ns.adobe.com/xfdf/")).Any())
                {
                    type = "underline";
                }
                else if (xfdf.Contains("text"))
                {
                    type = "text";
                }
                List<XElement> e =
                        doc.Root.Element(XName.Get("annots", "http://ns.adobe.com/xfdf/")).Elements(XName.Get(type, "http://ns.adobe.com/xfdf/")).Elements(XName.Get("contents", "http://ns.adobe.com/xfdf/")).ToList();

                // ToList never yields null. Only the first contents element is read, and the
                // highlight or underline annotations built above have none, giving "".
                if (e!=null && e.Count > 0)
                {
                    // Takes the element's full text value, with entities decoded.
                    notecontent = e[0].Value;
                }
            }
            return notecontent;
        }
        public int[] HexToColor(string hexString)
        {
            //replace # occurences
            if (hexString.IndexOf('#') != -1)
                hexString = hexString.Replace("#", "");
            int red, green, blue;


            // Reads the first six characters as RR, GG and BB pairs: "#FF8000" gives [255, 128,
            // 0]. Characters after the sixth, such as an alpha pair, are ignored, and fewer than
            // six make Substring throw.
            red = int.Parse(hexString.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            green = int.Parse(hexString.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            blue = int.Parse(hexString.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);

            int[] RGBArray = new int[3] { red, green, blue };
       
            return RGBArray;
        }

    }
}
