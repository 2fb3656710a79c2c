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
    /// A 2D affine matrix [a b c d h v]: x' = a*x + c*y + h, y' = b*x + d*y + v.
    /// </summary>
    public class Matrix2D
    {
        public double m_a;
        public double m_b;
        public double m_c;
        public double m_d;
        public double m_h;
        public double m_v;

        public Matrix2D(double a, double b, double c, double d, double h, double v)
        {
            m_a = a;
            m_b = b;
            m_c = c;
            m_d = d;
            m_h = h;
            m_v = v;
        }
    }
}
