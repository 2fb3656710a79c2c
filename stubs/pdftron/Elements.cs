// Stand-in for PDFTron: writing page content (Image, Element, ElementBuilder, ElementWriter). No
// page content is made: the writer places nothing.
using System;
using System.IO;
using System.Windows.Media.Imaging;
using pdftron.Common;

namespace pdftron.PDF
{
    public class Image
    {
        private readonly int width;
        private readonly int height;

        private Image(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>An image read from a picture file; the file's pixel size is kept.</summary>
        public static Image Create(PDFDoc doc, string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                BitmapFrame frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                return new Image(frame.PixelWidth, frame.PixelHeight);
            }
        }

        public int GetImageWidth()
        {
            return width;
        }

        public int GetImageHeight()
        {
            return height;
        }
    }

    /// <summary>A piece of page content: an image placed by a matrix.</summary>
    public class Element
    {
        internal Element()
        {
        }
    }

    public class ElementBuilder : IDisposable
    {
        public Element CreateImage(Image image, Matrix2D matrix)
        {
            return new Element();
        }

        public void Dispose()
        {
        }
    }

    public class ElementWriter : IDisposable
    {
        public void Begin(Page page)
        {
        }

        public void WritePlacedElement(Element element)
        {
        }

        public void End()
        {
        }

        public void Dispose()
        {
        }
    }
}
