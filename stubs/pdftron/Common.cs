// Stand-in for PDFTron: pdftron.Common (the library's exception and a 2D transform matrix).
using System;

namespace pdftron.Common
{
    public class PDFNetException : Exception
    {
        public PDFNetException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A 2D affine matrix [a b c d h v]: x' = a*x + c*y + h, y' = b*x + d*y + v. The stand-in
    /// places nothing with it, so it keeps no values.
    /// </summary>
    public class Matrix2D
    {
        public Matrix2D(double a, double b, double c, double d, double h, double v)
        {
        }
    }
}
