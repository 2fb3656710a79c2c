// Stand-in for PDFTron: the document model (PDFDoc, Page, PageIterator). A document opened from a
// path keeps the path and parses nothing: it has no pages until pages are pushed. Only whether the
// file is encrypted (has an /Encrypt entry) is read, for the security check.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using pdftron.Common;
using pdftron.SDF;

namespace pdftron.PDF
{
    public class PDFDoc : IDisposable
    {
        private readonly List<Page> pages = new List<Page>();
        private readonly string fileName;

        public PDFDoc()
        {
            fileName = "";
        }

        /// <summary>Opens the file at path; throws PDFNetException when there is no such file.</summary>
        public PDFDoc(string path)
        {
            if (!File.Exists(path))
            {
                throw new PDFNetException("File not found: " + path);
            }
            fileName = path;
        }

        /// <summary>
        /// Sets up decryption with the registered security handlers; true when the document may be
        /// read. A file with an /Encrypt entry may be read only when the handler registered as
        /// "Standard" gives its authorization data (on a refusal it is told through
        /// AuthorizeFailed); the stand-in checks no password against the file.
        /// </summary>
        public bool InitSecurityHandler()
        {
            if (fileName == "" || !Regex.IsMatch(File.ReadAllText(fileName, Encoding.Latin1), @"/Encrypt\b"))
            {
                return true;
            }
            SecurityDescriptor descriptor = SecurityManagerSingleton.Instance().GetHandler("Standard");
            if (descriptor == null)
            {
                return false;
            }
            SecurityHandler handler = descriptor.CreateFunction();
            if (handler.GetAuthorizationData(default(SecurityHandler.Permission)))
            {
                return true;
            }
            handler.AuthorizeFailed();
            return false;
        }

        public string GetFileName()
        {
            return fileName;
        }

        public int GetPageCount()
        {
            return pages.Count;
        }

        /// <summary>The page with this 1-based number, or an invalid page when there is none.</summary>
        public Page GetPage(int pageNumber)
        {
            if (pageNumber < 1 || pageNumber > pages.Count)
            {
                return new Page();
            }
            return pages[pageNumber - 1];
        }

        public PageIterator GetPageIterator()
        {
            return new PageIterator(pages);
        }

        /// <summary>Appends a copy of page (with its annotations) as the last page.</summary>
        public void PagePushBack(Page page)
        {
            Page copy = new Page(page.GetPageWidth(), page.GetPageHeight());
            for (int i = 0; i < page.GetNumAnnots(); i++)
            {
                copy.AnnotPushBack(page.GetAnnot(i));
            }
            copy.SetIndex(pages.Count + 1);
            pages.Add(copy);
        }

        /// <summary>The first top-level outline entry; invalid, as no outline is read.</summary>
        public Bookmark GetFirstBookmark()
        {
            return new Bookmark();
        }

        public void Lock()
        {
        }

        public void Unlock()
        {
        }

        public void RefreshFieldAppearances()
        {
        }

        public void Close()
        {
            pages.Clear();
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class Page
    {
        public enum Rotate
        {
            e_Rotate0,
            e_Rotate90,
            e_Rotate180,
            e_Rotate270
        }

        private readonly List<Annot> annots = new List<Annot>();
        private readonly double width;
        private readonly double height;
        private readonly bool valid;
        private int index;

        /// <summary>An invalid page, as GetPage returns for a number out of range.</summary>
        internal Page()
        {
        }

        internal Page(double width, double height)
        {
            this.width = width;
            this.height = height;
            valid = true;
        }

        internal void SetIndex(int pageNumber)
        {
            index = pageNumber;
        }

        public bool IsValid()
        {
            return valid;
        }

        /// <summary>The 1-based page number in its document, 0 when in none.</summary>
        public int GetIndex()
        {
            return index;
        }

        public double GetPageWidth()
        {
            return width;
        }

        public double GetPageHeight()
        {
            return height;
        }

        public int GetNumAnnots()
        {
            return annots.Count;
        }

        public Annot GetAnnot(int index)
        {
            return annots[index];
        }

        public void AnnotPushBack(Annot annot)
        {
            annots.Add(annot);
        }

        public void AnnotRemove(int index)
        {
            annots.RemoveAt(index);
        }

        /// <summary>Removes the annotation that wraps the same object as annot.</summary>
        public void AnnotRemove(Annot annot)
        {
            int found = annots.FindIndex(a => a.GetSDFObj() == annot.GetSDFObj());
            if (found >= 0)
            {
                annots.RemoveAt(found);
            }
        }
    }

    /// <summary>Walks the pages of a document: Current() is the page at the cursor, HasNext() says one is there.</summary>
    public class PageIterator
    {
        private readonly List<Page> pages;
        private int position;

        internal PageIterator(List<Page> pages)
        {
            this.pages = pages;
        }

        public bool HasNext()
        {
            return position < pages.Count;
        }

        public Page Current()
        {
            return pages[position];
        }

        public void Next()
        {
            position++;
        }
    }

    /// <summary>A rectangle in page units (points), given by two corners.</summary>
    public class Rect
    {
        public double x1;
        public double y1;
        public double x2;
        public double y2;

        public Rect(double x1, double y1, double x2, double y2)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
        }

        public double Width()
        {
            return Math.Abs(x2 - x1);
        }

        internal bool Contains(double x, double y)
        {
            return x >= Math.Min(x1, x2) && x <= Math.Max(x1, x2) && y >= Math.Min(y1, y2) && y <= Math.Max(y1, y2);
        }
    }

    /// <summary>A colour with components from 0 to 1 (red, green, blue); the stand-in draws nothing, so none is kept.</summary>
    public class ColorPt
    {
        public ColorPt(double red, double green, double blue)
        {
        }
    }
}
