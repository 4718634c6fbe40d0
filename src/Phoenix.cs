/*
 * Builds a fixed table of 20 image types for two reader series. Each entry holds a FileType, a
 * cassette, a pixel width and height, and an expected raw size of width × height × 2 bytes, that
 * is, 16 bits per pixel. GetImageType returns the first entry whose size or FileType matches, or
 * badImgType when none does. The returned IMG_TYPE is the table's own object, so changing its
 * fields changes the table for every later lookup.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CRystalViewNetCOM
{
    [ComVisible(false)]
    class Phoenix
    {

        /// <summary>
        /// The table stores width × height × 2 as the expected size, so the low-resolution 14x17
        /// entry expects 2172 × 2628 × 2 = 11,416,032 bytes.
        /// </summary>
        const int Width14X17LoRes = 2172;
        const int Height14X17LoRes = 2628;
        const int Width14X17HiRes9 = 3258;
        const int Width14X17HiRes12 = 4344;
        const int Height14X17HiRes9 = 3942;
        const int Height14X17HiRes12 = 5256;
        const int Width10X12LoRes = 1566;
        const int Height10X12LoRes = 1866;
        const int Width10X12HiRes9 = 2348;
        const int Width10X12HiRes12 = 3132;
        const int Height10X12HiRes9 = 2798;
        const int Height10X12HiRes12 = 3732;
        const int Width8X10LoRes = 1260;
        const int Height8X10LoRes = 1566;
        const int Width8X10HiRes9 = 1890;
        const int Width8X10HiRes12 = 2520;
        const int Height8X10HiRes9 = 2348;
        const int Height8X10HiRes12 = 3132;

        /// <summary>
        /// Constants are named height first, but the table passes the width before the height.
        /// </summary>
        const int C261_Height8x10LoRes = 1182;
        const int C261_Width8x10LoRes = 1380;
        const int C289_Height8x12LoRes = 1182;
        const int C289_Width8x12LoRes = 1674;
        const int C257_Height8x17LoRes = 1182;
        const int C257_Width8x17LoRes = 2490;

        const int C261_Height8x10HiRes = 2362;
        const int C261_Width8x10HiRes = 2760;
        const int C289_Height8x12HiRes = 2362;
        const int C289_Width8x12HiRes = 3348;
        const int C257_Height8x17HiRes = 2362;
        const int C257_Width8x17HiRes = 4982;
        /// <summary>
        /// The 289S height is double the 289 height at the same width, 2364 against 1182 at low
        /// resolution, so the 289S sizes differ from the 289 ones.
        /// </summary>
        const int C289S_Height8x12LoRes = 2364;
        const int C289S_Width8x12LoRes = 1674;
        const int C289S_Height8x12HiRes = 4724;
        const int C289S_Width8x12HiRes = 3348;
        /// <summary>
        /// The table uses three 273 layouts (IO, 8x10 and Both), each in two resolutions: six
        /// entries that all share FileType.Carousel_273.
        /// </summary>
        const int C273_HeightIOLoRes = 2208;
        const int C273_WidthIOLoRes = 1248;
        const int C273_HeightIOHIRes = 1104;
        const int C273_WidthIOHIRes = 624;
        const int C273_Height8x10LoRes = 1182;
        const int C273_Width8x10LoRes = 1388;
        const int C273_Height8x10HIRes = 2362;
        const int C273_Width8x10HIRes = 2776;
        const int C273_HeightBothLoRes = 1182;
        const int C273_WidthBothLoRes = 2420;
        const int C273_HeightBothHIRes = 2362;
        const int C273_WidthBothHIRes = 4834;

        /// <summary>
        /// Entries 0–5 are R_Series and entries 6–19 are T_Series.
        /// </summary>
        [ComVisible(false)]
        public enum ReaderType
        {
            R_Series = 0,
            T_Series = 1,
        }

        [ComVisible(false)]
        public enum FileType
        {
            LoRes_14x17 = 0,
            LoRes_10X12 = 1,
            LoRes_8x10 = 2,
            HiRes9_14x17 = 3,
            HiRes9_10X12 = 4,
            HiRes9_8x10 = 5,
            Carousel_257_8x17 = 6,
            Carousel_289_8x12 = 7, 
            Carousel_261_8x10 = 8,
            Carousel_289S_16x12 = 9,
            /// <summary>
            /// With no explicit value, Carousel_273 takes 10, one after Carousel_289S_16x12.
            /// </summary>
            Carousel_273,
        }

        /// <summary>
        /// Stored in IMG_TYPE.Size; all six 273 entries use CRS_COMBI, and both 289S entries use
        /// CRS_8x12.
        /// </summary>
        [ComVisible(false)]
        public enum Cassette
        {
            C_14x17 = 0,
            C_10x12 = 1,
            C_8x10 = 2,
            CRS_8x17 = 3,
            CRS_8x12 = 4,
            CRS_8x10 = 5,
            CRS_COMBI = 6,
        }
 
        /// <summary>
        /// Values start at 1, so 0 is not a named member.
        /// </summary>
        [ComVisible(false)]
        public enum ProdType
        {
            R200H = 1,
            R200V = 2,
            T100H = 3,
            T100V = 4,
        }

        [ComVisible(false)]
        public enum SpeedClass
        {
            sc_50,
            sc_75,
            sc_100,
            sc_200,
            sc_300,
            sc_400,
            sc_800,
            /// <summary>
            /// Members count up from 0, so this equals 7, the number of members before it.
            /// </summary>
            num_speed_classes
        };

        [ComVisible(false)]
        public enum LUT
        {
            Linear = 0,
            HighContrast = 1,
            Latitude = 2,
            Contrast = 3,
        }

        /// <summary>
        /// Both lookups loop up to this value rather than ImgType.Count, so it must match the 20
        /// entries added in the constructor; a larger value indexes past the list and throws.
        /// </summary>
        public readonly int ImgTypeSize = 20;
        public readonly List<IMG_TYPE> ImgType = new List<IMG_TYPE>();

        /// <summary>
        /// Returned when a lookup finds nothing. Its Index, Type, cassette and Reader equal entry
        /// 0's, so callers can tell it apart only by its zero size, width and height, or by
        /// reference.
        /// </summary>
        readonly IMG_TYPE badImgType;

        public Phoenix()
        {
            // Entries are added in Index order, so each Index equals its position in ImgType.
            ImgType.Add (new IMG_TYPE(0, Phoenix.FileType.LoRes_14x17, Phoenix.Cassette.C_14x17,  (Width14X17LoRes * Height14X17LoRes * 2), Width14X17LoRes, Height14X17LoRes, Phoenix.ReaderType.R_Series));
            ImgType.Add (new IMG_TYPE(1, Phoenix.FileType.LoRes_10X12, Phoenix.Cassette.C_10x12, (Width10X12LoRes * Height10X12LoRes * 2), Width10X12LoRes, Height10X12LoRes, Phoenix.ReaderType.R_Series));
            ImgType.Add (new IMG_TYPE(2, Phoenix.FileType.LoRes_8x10,  Phoenix.Cassette.C_8x10,  (Width8X10LoRes * Height8X10LoRes * 2), Width8X10LoRes, Height8X10LoRes, Phoenix.ReaderType.R_Series));
            ImgType.Add (new IMG_TYPE(3, Phoenix.FileType.HiRes9_14x17, Phoenix.Cassette.C_14x17, (Width14X17HiRes9 * Height14X17HiRes9 * 2), Width14X17HiRes9, Height14X17HiRes9, Phoenix.ReaderType.R_Series));
            ImgType.Add (new IMG_TYPE(4, Phoenix.FileType.HiRes9_10X12, Phoenix.Cassette.C_10x12, (Width10X12HiRes9 * Height10X12HiRes9 * 2), Width10X12HiRes9, Height10X12HiRes9, Phoenix.ReaderType.R_Series));
            ImgType.Add (new IMG_TYPE(5, Phoenix.FileType.HiRes9_8x10, Phoenix.Cassette.C_8x10,  (Width8X10HiRes9 * Height8X10HiRes9 * 2), Width8X10HiRes9, Height8X10HiRes9, Phoenix.ReaderType.R_Series));

            // Entries 6–8 are low resolution and 9–11 high resolution of the same three carousels;
            // a lookup by FileType reaches only the low-resolution ones, which come first.
            ImgType.Add (new IMG_TYPE(6, Phoenix.FileType.Carousel_257_8x17,  Phoenix.Cassette.CRS_8x17, (C257_Width8x17LoRes * C257_Height8x17LoRes * 2), C257_Width8x17LoRes, C257_Height8x17LoRes, Phoenix.ReaderType.T_Series));
            ImgType.Add (new IMG_TYPE(7, Phoenix.FileType.Carousel_289_8x12,  Phoenix.Cassette.CRS_8x12, (C289_Width8x12LoRes * C289_Height8x12LoRes * 2), C289_Width8x12LoRes, C289_Height8x12LoRes, Phoenix.ReaderType.T_Series));
            ImgType.Add (new IMG_TYPE(8, Phoenix.FileType.Carousel_261_8x10,  Phoenix.Cassette.CRS_8x10, (C261_Width8x10LoRes * C261_Height8x10LoRes * 2), C261_Width8x10LoRes, C261_Height8x10LoRes, Phoenix.ReaderType.T_Series));

            ImgType.Add (new IMG_TYPE(9, Phoenix.FileType.Carousel_257_8x17, Phoenix.Cassette.CRS_8x17, (C257_Width8x17HiRes * C257_Height8x17HiRes * 2), C257_Width8x17HiRes, C257_Height8x17HiRes, Phoenix.ReaderType.T_Series));
            ImgType.Add (new IMG_TYPE(10, Phoenix.FileType.Carousel_289_8x12, Phoenix.Cassette.CRS_8x12, (C289_Width8x12HiRes * C289_Height8x12HiRes * 2), C289_Width8x12HiRes, C289_Height8x12HiRes, Phoenix.ReaderType.T_Series));
            ImgType.Add (new IMG_TYPE(11, Phoenix.FileType.Carousel_261_8x10, Phoenix.Cassette.CRS_8x10, (C261_Width8x10HiRes * C261_Height8x10HiRes * 2), C261_Width8x10HiRes, C261_Height8x10HiRes, Phoenix.ReaderType.T_Series));

            // Entries 12 and 13 differ only in resolution: 1674 × 2364 × 2 = 7,914,672 bytes
            // against 3348 × 4724 × 2 = 31,631,904 bytes.
            ImgType.Add (new IMG_TYPE(12, Phoenix.FileType.Carousel_289S_16x12, Phoenix.Cassette.CRS_8x12, (C289S_Width8x12LoRes * C289S_Height8x12LoRes * 2), C289S_Width8x12LoRes, C289S_Height8x12LoRes, Phoenix.ReaderType.T_Series));
            ImgType.Add (new IMG_TYPE(13, Phoenix.FileType.Carousel_289S_16x12, Phoenix.Cassette.CRS_8x12, (C289S_Width8x12HiRes * C289S_Height8x12HiRes * 2), C289S_Width8x12HiRes, C289S_Height8x12HiRes, Phoenix.ReaderType.T_Series));

            ImgType.Add (new IMG_TYPE(14, Phoenix.FileType.Carousel_273, Phoenix.Cassette.CRS_COMBI, (C273_WidthIOLoRes * C273_HeightIOLoRes * 2), C273_WidthIOLoRes, C273_HeightIOLoRes, Phoenix.ReaderType.T_Series));
            ImgType.Add (new IMG_TYPE(15, Phoenix.FileType.Carousel_273, Phoenix.Cassette.CRS_COMBI, (C273_WidthIOHIRes * C273_HeightIOHIRes * 2), C273_WidthIOHIRes, C273_HeightIOHIRes, Phoenix.ReaderType.T_Series));
            ImgType.Add (new IMG_TYPE(16, Phoenix.FileType.Carousel_273, Phoenix.Cassette.CRS_COMBI, (C273_Width8x10LoRes * C273_Height8x10LoRes * 2), C273_Width8x10LoRes, C273_Height8x10LoRes, Phoenix.ReaderType.T_Series));
            ImgType.Add (new IMG_TYPE(17, Phoenix.FileType.Carousel_273, Phoenix.Cassette.CRS_COMBI, (C273_Width8x10HIRes * C273_Height8x10HIRes * 2), C273_Width8x10HIRes, C273_Height8x10HIRes, Phoenix.ReaderType.T_Series));
            ImgType.Add (new IMG_TYPE(18, Phoenix.FileType.Carousel_273, Phoenix.Cassette.CRS_COMBI, (C273_WidthBothLoRes * C273_HeightBothLoRes * 2), C273_WidthBothLoRes, C273_HeightBothLoRes, Phoenix.ReaderType.T_Series));
            ImgType.Add (new IMG_TYPE(19, Phoenix.FileType.Carousel_273, Phoenix.Cassette.CRS_COMBI, (C273_WidthBothHIRes * C273_HeightBothHIRes * 2), C273_WidthBothHIRes, C273_HeightBothHIRes, Phoenix.ReaderType.T_Series));

            badImgType = new IMG_TYPE(0, Phoenix.FileType.LoRes_14x17, Phoenix.Cassette.C_14x17, 0, 0, 0, Phoenix.ReaderType.R_Series);
        }

        /// <summary>
        /// Overwrites every field except Index; index must be below ImgType.Count or the indexer
        /// throws. The cassette goes into Size and the byte count into FileSize.
        /// </summary>
        private void SetImgType(int index, Phoenix.FileType eFT, Phoenix.Cassette eCas, int size, int width, int height, Phoenix.ReaderType reader)
        {
            ImgType[index].Type = eFT;
            ImgType[index].Size = eCas;
            ImgType[index].FileSize = size;
            ImgType[index].Width = width;
            ImgType[index].Height = height;
            ImgType[index].Reader = reader;
        }

        /// <summary>
        /// Linear search in Index order, and the first equal FileSize wins; a fileSize of 0 matches
        /// no entry and yields badImgType.
        /// </summary>
        public IMG_TYPE GetImageType( long fileSize )
        {

           for( int i=0; i<ImgTypeSize; i++ )
            {
                if( ImgType[i].FileSize == fileSize )
                    return ImgType[i];
            }

            return badImgType;
        }

        /// <summary>
        /// Returns the lowest-indexed entry with that FileType; for Carousel_273 that is entry 14,
        /// so entries 15–19 cannot be reached this way.
        /// </summary>
        public IMG_TYPE GetImageType( FileType fileType )
        {
            for( int i=0; i < ImgTypeSize; i++ )
            {
                if( ImgType[i].Type == fileType )
                    return ImgType[i];
            }

            return badImgType;
        }
    }

    [ComVisible (false)]
    class IMG_TYPE
    {
        public int Index;
        public Phoenix.FileType Type;
        /// <summary>
        /// Holds the cassette, not a byte count; the byte count is in FileSize.
        /// </summary>
        public Phoenix.Cassette Size;
        public int FileSize;
        public int Width;
        public int Height;
        public Phoenix.ReaderType Reader;

        public IMG_TYPE(int index, Phoenix.FileType eFT, Phoenix.Cassette eCas, int size, int width, int height, Phoenix.ReaderType reader)
        {
            Index = index;
            Type = eFT;
            Size = eCas;
            FileSize = size;
            Width = width;
            Height = height;
            Reader = reader;
        }
    }
}
