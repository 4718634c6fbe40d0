// Stand-in for the Alacrity processing engine (COM interface Alacrity1.AlacrityInterface). A plain
// stand-in: it takes the exam parameters and hands back the 16-bit image scaled to the engine's
// 12-bit output range, without the engine's enhancement.
using System;

namespace Alacrity1
{
    public class AlacrityInterface
    {
        // The engine's failure codes, as CRystalViewNetCOM's ALCDLLRETURN lists them.
        private const int ALCIMGSIZENOTMATCH = 529;
        private const int ALCNOTOPENED = 532;

        private byte[] image;

        public enum LUTMode { Linear, HighContrast, Latitude, Contrast }
        public enum Order { Intel }
        public enum PMI { BlackIs0 }
        public enum ImgProcessMode { ModePValue }

        public float Contrast { get; set; }
        public float Edge { get; set; }
        public float Latitude { get; set; }
        public float LEX { get; set; }
        public float UEX { get; set; }
        public float NSR { get; set; }
        public LUTMode LUT { get; set; }
        public Order ByteOrder { get; set; }
        public PMI PhotometricInterp { get; set; }
        public ImgProcessMode ImageProcessMode { get; set; }

        public int GetVersion(out string version)
        {
            version = typeof(AlacrityInterface).Assembly.GetName().Version.ToString();
            return 0;
        }

        public int Init(int width, int height, int bits, byte[] inImage)
        {
            image = null;
            if (inImage == null || width <= 0 || height <= 0 || inImage.Length != (long)width * height * bits / 8)
                return ALCIMGSIZENOTMATCH;
            image = inImage;
            return 0;
        }

        // A new buffer of little-endian 16-bit samples, each scaled from 16 to 12 bits.
        public int GetImage(out object outImage)
        {
            outImage = null;
            if (image == null)
                return ALCNOTOPENED;
            byte[] result = new byte[image.Length];
            for (int i = 0; i + 1 < image.Length; i += 2)
            {
                int value = BitConverter.ToUInt16(image, i) >> 4;
                result[i] = (byte)value;
                result[i + 1] = (byte)(value >> 8);
            }
            outImage = result;
            return 0;
        }
    }
}
