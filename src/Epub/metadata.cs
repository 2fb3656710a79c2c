/*
 * Reads the book title from the first dc:title element of a loaded OPF document into EPUBModel,
 * adding the Dublin Core prefix to the caller's namespace manager.
 */
using System;
using System.Xml;
using WinOfflineReader.Model;

namespace WinOfflineReader.Epub
{
    class Metadata
    {
        public Metadata(XmlDocument opfDoc, XmlNamespaceManager nsmgr)
        {
            nsmgr.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
            // With no dc:title element n is null and the next line throws.
            XmlNode n = opfDoc.SelectSingleNode("//dc:title", nsmgr);
            EPUBModel.Instance.Title = n.InnerText;
            Console.WriteLine("Title::"+n.InnerText);
           
        }
    }
}
