// Stand-in for the LEADTOOLS imaging toolkit (namespace Leadtools): a 16-bit grey image, its
// window-level colour table and the licence switch. Written from the calls CRystalViewNetCOM makes.
using System;

namespace Leadtools
{
    public enum RasterSupportType { }

    // The stand-in holds no licence: every support type stays locked and no key unlocks one.
    public static class RasterSupport
    {
        public static bool IsLocked(RasterSupportType type)
        {
            return true;
        }

        public static void Unlock(RasterSupportType type, string key)
        {
        }
    }

    public enum RasterImageFormat { Raw }
    public enum RasterByteOrder { Gray }
    public enum RasterViewPerspective { TopLeft }
    public enum RasterWindowLevelMode { PaintAndProcessing }

    public struct RasterColor
    {
        public byte R;
        public byte G;
        public byte B;
        public byte Reserved;
    }

    public class RasterImage : IDisposable
    {
        public RasterImage(int width, int height)
        {
            Width = width;
            Height = height;
            Pixels = new ushort[width * height];
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        // Row-major samples, top row first.
        public ushort[] Pixels { get; private set; }
        // Display colour of each pixel, set by WindowLevel; null shows the samples' high bytes.
        internal RasterColor[] Shades { get; private set; }

        // Bits lowBit..highBit of each sample, as a number, index the table for its display colour.
        public void WindowLevel(int lowBit, int highBit, RasterColor[] table, RasterWindowLevelMode mode)
        {
            int mask = (1 << (highBit - lowBit + 1)) - 1;
            Shades = new RasterColor[Pixels.Length];
            for (int i = 0; i < Pixels.Length; i++)
            {
                Shades[i] = table[Math.Min((Pixels[i] >> lowBit) & mask, table.Length - 1)];
            }
        }

        public RasterImage Clone()
        {
            RasterImage copy = new RasterImage(Width, Height);
            Array.Copy(Pixels, copy.Pixels, Pixels.Length);
            copy.Shades = Shades == null ? null : (RasterColor[])Shades.Clone();
            return copy;
        }

        public void Dispose()
        {
            Pixels = new ushort[0];
            Shades = null;
        }
    }
}
