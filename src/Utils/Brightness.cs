using System;
using System.Runtime.InteropServices;

namespace WinOfflineReader.Utils
{
    /// <summary>
    /// Screen brightness through the display's gamma ramp.
    /// </summary>
    public class Brightness
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct RAMP
        {
            /// <summary>
            /// SetDeviceGammaRamp reads exactly 256 WORD entries per channel, so each array is
            /// marshalled inline at that size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public ushort[] Red;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public ushort[] Green;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public ushort[] Blue;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern bool SetDeviceGammaRamp(IntPtr hDC, ref RAMP lpRamp);

        /// <summary>
        /// level runs from 0 to 100: 100 (BrightnessLevel.DefaultBrigthtness) is the normal
        /// screen, 0 half as bright.
        /// </summary>
        public void SetBrightness(short level)
        {
            // This maps 0..100 onto 128..256, clamping out-of-range levels first. At level 100 the
            // factor is 256, so entry 255 becomes 65280, full scale. At level 0 it is 128, and
            // entry 255 becomes 32640.
            int factor = Math.Max(0, Math.Min(100, (int)level)) * 128 / 100 + 128;
            RAMP ramp = new RAMP { Red = new ushort[256], Green = new ushort[256], Blue = new ushort[256] };
            for (int i = 0; i < 256; i++)
            {
                ushort value = (ushort)Math.Min(65535, i * factor);
                ramp.Red[i] = value;
                ramp.Green[i] = value;
                ramp.Blue[i] = value;
            }
            // A null window handle gives the whole-screen DC. It is released with the same null
            // handle.
            IntPtr dc = GetDC(IntPtr.Zero);
            SetDeviceGammaRamp(dc, ref ramp);
            ReleaseDC(IntPtr.Zero, dc);
        }
    }
}
