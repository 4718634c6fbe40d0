// Stand-in for the LEADTOOLS codecs (namespace Leadtools.Codecs): loads headerless raw 16-bit grey
// samples, little-endian as on this machine, with the layout that the LoadInformation handler supplies.
using System;
using System.IO;

namespace Leadtools.Codecs
{
    /// <summary>
    /// Load here reads only headerless 16-bit samples, two bytes each in machine order, at the
    /// offset and size the LoadInformation handler sets. It ignores its order, firstPage and
    /// lastPage arguments, which LEADTOOLS applies when loading.
    /// </summary>
    public enum CodecsLoadByteOrder { BgrOrGray }
    public enum CodecsPhotoInterpolation { BlackIsZero }

    public class CodecsLoadInformationEventArgs : EventArgs
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public RasterImageFormat Format { get; set; }
        public int BitsPerPixel { get; set; }
        public int XResolution { get; set; }
        public int YResolution { get; set; }
        public long Offset { get; set; }
        public bool WhiteOnBlack { get; set; }
        public bool Pad4 { get; set; }
        public RasterByteOrder Order { get; set; }
        public bool LeastSignificantBitFirst { get; set; }
        public RasterViewPerspective ViewPerspective { get; set; }
        public CodecsPhotoInterpolation PhotoInterpolation { get; set; }
    }

    public class CodecsLoadOptions
    {
        public RasterImageFormat Format { get; set; }
    }

    public class CodecsOptions
    {
        private readonly CodecsLoadOptions load = new CodecsLoadOptions();

        public CodecsLoadOptions Load
        {
            get { return load; }
        }
    }

    public class RasterCodecs : IDisposable
    {
        private readonly CodecsOptions options = new CodecsOptions();

        public static void Startup()
        {
        }

        public static void Shutdown()
        {
        }

        public event EventHandler<CodecsLoadInformationEventArgs> LoadInformation;

        public CodecsOptions Options
        {
            get { return options; }
        }

        public void PreloadCodecs(int lazy, int count, string formats)
        {
        }

        // The raw format has no header: the LoadInformation handler gives the size and offset.
        public RasterImage Load(Stream stream, int bitsPerPixel, CodecsLoadByteOrder order, int firstPage, int lastPage)
        {
            CodecsLoadInformationEventArgs info = new CodecsLoadInformationEventArgs();
            info.Format = Options.Load.Format;
            info.BitsPerPixel = bitsPerPixel;
            if (LoadInformation != null)
            {
                LoadInformation(this, info);
            }

            RasterImage image = new RasterImage(info.Width, info.Height);
            byte[] data = new byte[image.Pixels.Length * 2];
            stream.Seek(info.Offset, SeekOrigin.Begin);
            int read = 0, n;
            while (read < data.Length && (n = stream.Read(data, read, data.Length - read)) > 0)
            {
                read += n;
            }
            if (read < data.Length)
            {
                throw new EndOfStreamException("The raw data is smaller than " + info.Width + " x " + info.Height + " samples.");
            }
            Buffer.BlockCopy(data, 0, image.Pixels, 0, data.Length);
            return image;
        }

        public void Dispose()
        {
            LoadInformation = null;
        }
    }
}
