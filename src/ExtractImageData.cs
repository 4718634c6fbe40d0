/*
 * Bundles public fields for input file bytes, output image and attribute bytes, an ImgAttb and a
 * DPI value.
 */
namespace CRystalViewNetCOM
{
    class ExtractImageData
    {
        public static readonly string TEMP_IMAGE_FILENAME = "Combi_Data_Corrected.tmp"; 
        public ImgAttb imgAttb;
        public byte[] outAttb;
        public byte[] outImage;
        public byte[] inFile;
        public int nDPI;
    }
}
