/*
 * Describes one final image inside a larger scanned frame of 16-bit pixels, by type, resolution,
 * offset and size, and cuts that image out of the frame. ExtractFinalImage is the entry point.
 * Depending on Main.dllSetting.ExtImgMode, it judges the region by sampling lines through it
 * (IsImageValid and its helpers) and may shift the offsets toward the first bright edge
 * (AdjustFinalImagePosition). It then copies the region row by row into ImgBuf, halves
 * 600-resolution panels by 2x2 averaging, and writes the result as an inverted grayscale BMP. The
 * static Main.ExtT220 flag, not the constructor used, decides which of the two type enums the
 * methods read.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Resources;
using Controller;



namespace CRystalViewNetCOM
{
    //*********************************************************************
    // External input image information
    //*********************************************************************
    class ExtImgAttb
    {
        //T220
        public enum IOTypeT220
        {
            /// <summary>
            /// Declaration order gives values 0 to 5. An object built with the IOType constructor
            /// leaves ImgTypeT220 at its default, P2_5x7.
            /// </summary>
            P2_5x7,
            P4x8,
            IO4,
            P3x6,
            IO2,
            IO1
        }

        public static readonly int HEIGHT_24ppmm = 4726;
        public static readonly int WIDTH_24ppmm = 9910;

        public static readonly int HEIGHT_12ppmm = 2362;
        public static readonly int WIDTH_12ppmm = 4954;

        public static readonly int HEIGHT_6ppmm = 1182;
        public static readonly int WIDTH_6ppmm = 2476;

        public static readonly int HEIGHT_14x17_24ppmm = 8340;
        public static readonly int WIDTH_14x17_24ppmm = 9602;

        /// <summary>
        /// Holds the extracted image at two bytes per pixel, read back with BitConverter.ToUInt16,
        /// with rows packed Width*2 bytes apart and no padding.
        /// </summary>
        public byte[] ImgBuf;
        /// <summary>
        /// Set to true only when the most recent ExtractFinalImage call halved the image. Width and
        /// Height then describe the halved size.
        /// </summary>
        public bool b600to300DPI;

        //******************
        // Constructor
        //******************
        public ExtImgAttb(IOTypeT220 type, ExtImgAttb.RSLT rslt, int X, int Y, int W, int H)
        {
            // Sets only ImgTypeT220. ImgType stays at IO0 and Valid stays false until
            // ExtractFinalImage runs.
            this.ImgTypeT220 = type;
            this.Resolution = rslt;
            this.XOffset = X;
            this.YOffset = Y;
            this.Width = W;
            this.Height = H;
        }
        public ExtImgAttb(IOType type, RSLT rslt, int X, int Y, int W, int H)
        {
            // Sets only ImgType. ImgTypeT220 stays at its default, P2_5x7.
            this.ImgType = type;
            this.Resolution = rslt;
            this.XOffset = X;
            this.YOffset = Y;
            this.Width = W;
            this.Height = H;
        }

        //Make input image size string
        public string CassetteSize()
        {
            // Stays empty if the enum holds a value that no case lists, such as a number cast into
            // the enum.
            string sCassetteType = "";

            // The global flag picks the enum, so an object built with the other constructor reads
            // a defaulted type here.
            if (Main.ExtT220)
            {
                switch (ImgTypeT220)
                {
                    case IOTypeT220.IO1:
                        sCassetteType = "IO 1";
                        break;
                    case IOTypeT220.IO2:
                        sCassetteType = "IO 2";
                        break;
                    case IOTypeT220.IO4:
                        sCassetteType = "IO 4";
                        break;
                    case IOTypeT220.P2_5x7:
                        sCassetteType = "Panel 2.5x7";
                        break;
                    case IOTypeT220.P3x6:
                        sCassetteType = "Panel 3x6";
                        break;
                    case IOTypeT220.P4x8:
                        sCassetteType = "Panel 4x8";
                        break;
                }

            }
            else
            {
                switch (ImgType)
                {
                    case IOType.IO0: sCassetteType = "IO 0"; break;
                    case IOType.IO2: sCassetteType = "IO 2"; break;
                    case IOType.IO4: sCassetteType = "IO 4"; break;
                    case IOType.Panel: sCassetteType = "Panel"; break;
                }
            }

            return sCassetteType;
        }

        //Extract Image data for one final image by scanned data
        public bool ExtractFinalImage(byte[] inData, int nOrgW, int nOrgH, int nNum)
        {
            string sBmpName;
            // Mode 1 forces valid and mode 2 forces invalid. Mode 3 validates without moving the
            // region. Any other value, 0 included, validates and, if valid, adjusts XOffset and
            // YOffset before the copy below uses them.
            if (Main.dllSetting.ExtImgMode == 1) {  //force to recognite as valid
                Valid = true;
            }
            else if (Main.dllSetting.ExtImgMode == 2) { //force to recognite as invalid
                Valid = false;
            }
            else if (Main.dllSetting.ExtImgMode == 3)
            {    //judge image valid or invalid by comparing white level and detect level
                Valid = IsImageValid(inData, nOrgW, nOrgH);
            }
            else
            {
                Valid = IsImageValid(inData, nOrgW, nOrgH);
                if (Valid)  //adjust position by comparing maximum white level.
                {
                    AdjustFinalImagePosition(inData, nOrgW, nOrgH);
                }
            }

            // An invalid result returns before ImgBuf is replaced, so the buffer keeps whatever it
            // held before.
            if (!Valid)  return false;

            //Extract image
            int nBufSize = this.Height * this.Width * 2;
            // Two bytes per pixel. For example, 100x50 pixels needs 10000 bytes.
            ImgBuf = new byte[nBufSize];

            int nLine, nDestLine;
            nLine = nOrgW * 2;
            nDestLine = this.Width * 2;

            // Byte offset of the region's top-left pixel. For example, with nOrgW 100, XOffset 10
            // and YOffset 3, the offset is 3*200 + 10*2 = 620.
            int nOffset = this.YOffset * nLine + this.XOffset * 2;
            int nOffsetDest = 0;

            for (int y = 0; y < this.Height; y++)
            {
                // Copies one region row of Width*2 bytes, then the source moves a full frame row
                // ahead. The region must lie inside the frame, or Array.Copy throws.
                Array.Copy(inData, nOffset, ImgBuf, nOffsetDest, nDestLine);
                nOffset += nLine;
                nOffsetDest += nDestLine;
            }

            //If 600ppi, change to 300ppi
            b600to300DPI = false;
            // Only non-T220 panels at R600 are halved. Every other case keeps the copied size.
            if (!Main.ExtT220 && Resolution == RSLT.R600 && ImgType == IOType.Panel)
            {
                // Integer halving drops a trailing odd row or column. For example, a width of 101
                // becomes 50.
                int nW = this.Width / 2;
                int nH = this.Height / 2;
                int nSrcLine = this.Width * 2;
                int nSizeDest = nW * nH * 2;
                byte[] newImg = new byte[nSizeDest];

                int nOffsetDest2 = nW * 2;
                for (int yy = 0; yy < nH; yy++)
                {
                    for (int xx = 0; xx < nW; xx++)
                    {
                        // Source pixel (2*xx, 2*yy) starts at byte nSrcLine*2*yy + 4*xx. The next
                        // three reads take its right, lower and lower-right neighbours.
                        UInt32 val0 = BitConverter.ToUInt16(ImgBuf, nSrcLine * 2 * yy + 4 * xx);
                        UInt32 val1 = BitConverter.ToUInt16(ImgBuf, nSrcLine * 2 * yy + 4 * xx + 2);
                        UInt32 val2 = BitConverter.ToUInt16(ImgBuf, nSrcLine * (2 * yy + 1) + 4 * xx);
                        UInt32 val3 = BitConverter.ToUInt16(ImgBuf, nSrcLine * (2 * yy + 1) + 4 * xx + 2);
                        // Four 16-bit values fit in UInt32, and the division truncates. For
                        // example, 100, 102, 104 and 106 sum to 412 and give 103.
                        UInt32 avrg = (val0 + val1 + val2 + val3)/4;

                        Array.Copy(BitConverter.GetBytes((UInt16)avrg), 0, newImg, yy * nOffsetDest2 + xx * 2, 2);
                    }
                }

                Array.Resize(ref this.ImgBuf, nSizeDest);
                ImgBuf = newImg;

                // Updating Width and Height keeps the BMP writer and callers in step with the
                // halved buffer.
                this.Width = nW;
                this.Height = nH;

                b600to300DPI = true;
            }

            //Save image to BMP file
            sBmpName = Path.Combine(Main.DataFolder, "TmpImage" + nNum.ToString() + ".bmp");
            // Uses the size after any halving. The file is TmpImage plus nNum in Main.DataFolder,
            // so a repeated nNum overwrites the earlier file.
            RawDataToBmp(sBmpName, this.Width, this.Height, 16, ref this.ImgBuf);

            return true;
        }

        //Judge image valid or not by comparing white level and detect level
        private bool IsImageValid(byte[] inData, int nOrgW, int nOrgH)
        {
            // A pixel counts only when it is strictly above this level. The four line checks run
            // in order and stop at the first that passes.
            int nDetectLevel = Main.dllSetting.ImgDetectLevel;
            bool bRet;

            //check horizontal line at 1/4 location
            bRet = IsHorizontalValid(inData, nOrgW, nDetectLevel, 25);
            if (bRet) return true;

            //check horizontal line at 3/4 location
            bRet = IsHorizontalValid(inData, nOrgW, nDetectLevel, 75);
            if (bRet) return true;

            //check vertical line at 1/4 lcoation
            bRet = IsVerticalValid(inData, nOrgW, nOrgH, nDetectLevel, 25);
            if (bRet) return true;

            //check vertical line at 3/4 location
            bRet = IsVerticalValid(inData, nOrgW, nOrgH, nDetectLevel, 75);
            if (bRet) return true;

            return false;
        }

        //Judge image valid or not by comparing white level and detect level
        private bool IsVerticalValid(byte[] inData, int nOrgW, int nOrgH, int nDetectLevel, int nLinePosPerc)
        {
            // For example, a Height of 1000 gives nValidCnt = 50, and more than 50 bright pixels,
            // so at least 51, are needed.
            int nValidPerc = 5;     //at least 5% of image height exceed detect level -> image valid
            int nValidCnt = (int)((float)this.Height * (float)nValidPerc / 100f + 0.5f);    //calc count of image height exciding detect level
            float fExtraPixelRatio = 5.0f;
            // The scan extends 5% of Height beyond each end of the region and is clamped to the
            // frame's rows 0 to nOrgH-1.
            int nExtraPixel = GetExtraPixel(fExtraPixelRatio, this.Height); //consider extra W and H pixels
            int nDetectStartY = this.YOffset - nExtraPixel;
            int nDetectEndY = this.YOffset + this.Height + nExtraPixel;
            if (nDetectStartY < 0)
                nDetectStartY = 0;
            if (nDetectEndY > nOrgH) 
                nDetectEndY = nOrgH;
            // The sampled column sits nLinePosPerc percent across the region, rounded. For
            // example, a Width of 400 at 25% gives XOffset + 100.
            int nDetectX = this.XOffset + (int)((float)this.Width * (float)nLinePosPerc / 100f + 0.5f);
            int nDetectOffsetX = nDetectX * 2;  //2byte per 1pixel

            int nValidCntCurr = 0;         //defined pixel count in vertical line exceed detect level
            int nLine = nOrgW * 2;
            for (int y = nDetectStartY; y < nDetectEndY; y++)
            {
                // Reads one 16-bit pixel from row y at the fixed column.
                int val = BitConverter.ToUInt16(inData, y * nLine + nDetectOffsetX);
                if (val > nDetectLevel)
                {
                    nValidCntCurr++;
                    if (nValidCntCurr > nValidCnt)  //compare pixel count with limit count
                    {
                        return true;    //image is valid
                    }
                }
            }
            return false;   //image is invalid
        }

        //Judge image valid or not by comparing white level and detect level
        private bool IsHorizontalValid(byte[] inData, int nOrgW, int nDetectLevel, int nLinePosPerc)
        {
            int nValidPerc = 5;     //at least 5% of image width exceed detect level -> image valid
            // Mirrors IsVerticalValid on a row: the count comes from Width, and the scan widens by
            // 5% of Width and is clamped to 0 through nOrgW-1.
            int nValidCnt = (int)((float)this.Width * (float)nValidPerc / 100f + 0.5f);    //calc count of image width exciding detect level
            float fExtraPixelRatio = 5.0f;
            int nExtraPixel = GetExtraPixel(fExtraPixelRatio, this.Width); //consider extra W and H pixels
            int nDetectStartX = this.XOffset - nExtraPixel;
            int nDetectEndX = this.XOffset + this.Width + nExtraPixel;
            if (nDetectStartX < 0) 
                nDetectStartX = 0;
            if (nDetectEndX > nOrgW) 
                nDetectEndX = nOrgW;
            int nDetectY = this.YOffset + (int)((float)this.Height * (float)nLinePosPerc / 100f + 0.5f);
            // Byte offset of the start of the sampled frame row, which lies nLinePosPerc percent
            // down the region.
            int nDetectOffsetY = nDetectY * nOrgW * 2;  //2byte per 1pixel

            int nValidCntCurr = 0;         //defined pixel count in horizontal line exceed detect level
            for (int x = nDetectStartX; x < nDetectEndX; x++)
            {
                int val = BitConverter.ToUInt16(inData, nDetectOffsetY + x * 2);
                if (val > nDetectLevel)
                {
                    nValidCntCurr++;
                    if (nValidCntCurr > nValidCnt)  //compare pixel count with limit count
                    {
                        return true;    //image is valid
                    }
                }
            }
            return false;   //image is invalid
        }

        //Return extra pixels for want ratio
        private int GetExtraPixel(float fPercent, int nSize)
        {
            int nExtraPixel;
            // Rounds half up for non-negative sizes. For example, 1050 at 5% is 52.5, which gives
            // 53.
            float fExtraPixel = nSize * fPercent / 100.0f;
            nExtraPixel = (int)(fExtraPixel + 0.5f);

            return nExtraPixel;
        }

        //After went invalid judgement, adjust XOffset and YOffset
        //This function is for no use by T220
        public void AdjustFinalImagePosition(byte[] inData, int nOrgW, int nOrgH)
        {
            // Position adjustment never runs for T220 or for panels, and those return with the
            // offsets unchanged.
            if (Main.ExtT220) return;

            if (ImgType == IOType.Panel) return;

            int nLineWidth = 0;
            int nBasisLength = 0;
            int nResMultiplier = 1;
            int nAdjustDetectLevel = 0;

            // Scales the sampling sizes with resolution: 1 for R150, 2 for R300 and 4 for R600.
            // The detect level is the same setting in every branch.
            if (Resolution == RSLT.R150)
            {
                nResMultiplier = 1;
                nAdjustDetectLevel = Main.dllSetting.ImgDetectLevel;
            }
            else if (Resolution == RSLT.R300)
            {
                nResMultiplier = 2;
                nAdjustDetectLevel = Main.dllSetting.ImgDetectLevel;
            }
            else if (Resolution == RSLT.R600)
            {
                nResMultiplier = 4;
                nAdjustDetectLevel = Main.dllSetting.ImgDetectLevel;
            }

            // Thickness of the band of lines that is averaged.
            nLineWidth = nResMultiplier * LINE_ARRAY_SIZE;

            // Search window length per type. Panel has already returned, so one of these three
            // always applies.
            if (ImgType == IOType.IO0) nBasisLength = nResMultiplier * ADJUST_WND_IO0;
            else if (ImgType == IOType.IO2) nBasisLength = nResMultiplier * ADJUST_WND_IO2;
            else if (ImgType == IOType.IO4) nBasisLength = nResMultiplier * ADJUST_WND_IO4;

            //Check horizontal
            UInt16 val;
            uint[] LineArrayH = new uint[nBasisLength];
            Array.Clear(LineArrayH, 0, nBasisLength);

            //XOffset of final image
            int nImgCenterX = this.XOffset + this.Width / 2;
            //YOffset of final image
            int nImgCenterY = this.YOffset + this.Height / 2;

            //nBasisLength computed by final image XOffset, count
            int nStartX = this.XOffset - nBasisLength / 2;
            int nEndX = this.XOffset + nBasisLength / 2;
            //
            //nLineWidth computed by YOffset
            int nStartY = nImgCenterY - nLineWidth / 2;
            int nEndY = nImgCenterY + nLineWidth / 2;
            int nAdjOffsetX = 0;
            int nCnt = 0;
            UInt32 avg;
            int nAdjOffsetY = this.YOffset;
            int nAdjOffsetX2 = this.XOffset;
            // Sums each window column over nLineWidth rows through the image's vertical centre. At
            // most 80 rows of 65535 fit easily in uint.
            for (int y = nStartY; y < nEndY; y++)
            {
                nCnt = 0;
                for (int x = nStartX; x < nEndX; x++)
                {
                    val = BitConverter.ToUInt16(inData, y * nOrgW * 2 + x * 2);
                    LineArrayH[nCnt] += val;
                    nCnt++;
                }
            }

            for (nCnt = 0; nCnt < nBasisLength; nCnt++)
            {
                // Turns each sum into the average over the band.
                LineArrayH[nCnt] /= (uint)nLineWidth;

                avg = LineArrayH[nCnt];
                if (avg > nAdjustDetectLevel)
                {
                    // The first column above the level sets the shift. For example, for IO2 at
                    // R300 the window is 60 wide; a bright column at index 25 gives 30-25 = 5, so
                    // XOffset moves 5 left, onto that column.
                    nAdjOffsetX = nBasisLength / 2 - nCnt;
                    break;
                }
            }

            // If no column passes, the shift stays 0 and XOffset is unchanged.
            if (nAdjOffsetX != 0)
                nAdjOffsetX2 = this.XOffset - nAdjOffsetX;

            //=========================================================
            //Check vertical
            UInt32[] LineArrayV = new UInt32[nBasisLength];
            Array.Clear(LineArrayV, 0, nBasisLength);

            // The same search turned 90 degrees: a band of columns through the horizontal centre,
            // and a window of rows centred on the current YOffset.
            nStartX = nImgCenterX - nLineWidth / 2;
            nEndX = nImgCenterX + nLineWidth / 2;
            nStartY = YOffset - nBasisLength / 2;
            nEndY = YOffset + nBasisLength / 2;
            for (int x = nStartX; x < nEndX; x++)
            {
                nCnt = 0;
                for (int y = nStartY; y < nEndY; y++)
                {
                    val = BitConverter.ToUInt16(inData, y * nOrgW * 2 + x * 2);
                    LineArrayV[nCnt] += val;
                    nCnt++;
                }
            }

            // Reuses the variable for the vertical shift, reset so that a miss leaves YOffset
            // unchanged.
            nAdjOffsetX = 0;
            for (nCnt = 0; nCnt < nBasisLength; nCnt++)
            {
                LineArrayV[nCnt] /= (uint)nLineWidth;

                avg = LineArrayV[nCnt];
                if (avg > nAdjustDetectLevel)
                {
                    nAdjOffsetX = nBasisLength / 2 - nCnt;
                    break;
                }
            }

            if (nAdjOffsetX != 0)
                nAdjOffsetY = this.YOffset - nAdjOffsetX;

            //Adjust XOffset and YOffset
            this.XOffset = nAdjOffsetX2;
            this.YOffset = nAdjOffsetY;
        }

        /// <summary>
        /// Maps the enum to 150, 300 or 600, and returns 0 for any other value.
        /// </summary>
        public int GetDPI()
        {
            int nDPI = 0;

            if (Resolution == RSLT.R150) nDPI = 150;
            else if (Resolution == RSLT.R300) nDPI = 300;
            else if (Resolution == RSLT.R600) nDPI = 600;

            return nDPI;
        }

        /// <summary>
        /// Base band thickness and per-type window lengths, each multiplied by the resolution
        /// multiplier in AdjustFinalImagePosition.
        /// </summary>
        static readonly int LINE_ARRAY_SIZE = 20;
        static readonly int ADJUST_WND_IO0 = 23;
        static readonly int ADJUST_WND_IO2 = 30;
        static readonly int ADJUST_WND_IO4 = 45;
        public enum IOType
        {
            IO0,
            IO2,
            IO4,
            Panel
        };

        public enum RSLT
        {
            R150,
            R300,
            R600
        }

        /// <summary>
        /// XOffset and YOffset locate the region in the source frame. Width and Height are its size
        /// in pixels.
        /// </summary>
        public IOTypeT220 ImgTypeT220 { get; set; }
        public IOType ImgType { get; set; }
        public int XOffset { get; set; }
        public int YOffset { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public RSLT Resolution { get; set; }
        /// <summary>
        /// Result of the last ExtractFinalImage judgement, including forced modes 1 and 2.
        /// </summary>
        public bool Valid { get; set; }

        /// Convert to BMP file
        public void RawDataToBmp(string filename, int width, int height, int nNumBits, ref byte[] inImg)
        {
            // Expands each 16-bit input pixel into equal blue, green and red bytes of a 24-bit
            // bitmap. inImg must hold at least width*height*2 bytes.
            Bitmap bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Rectangle BoundsRect = new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height);
            System.Drawing.Imaging.BitmapData BmpData = bmp.LockBits(BoundsRect,
                                                            System.Drawing.Imaging.ImageLockMode.ReadWrite,
                                                            bmp.PixelFormat);

            IntPtr ptr = BmpData.Scan0;//Get heap address of BMP data

            //Bitmap bytes changed to Byte[] 
            int bytes = BmpData.Stride * bmp.Height;
            // For nNumBits 16, this is 65536.
            int nBwRatio = (int)Math.Pow(2f, nNumBits);

            //create BMP 
            byte[] rgbValues = new byte[bytes];
            System.Runtime.InteropServices.Marshal.Copy(ptr, rgbValues, 0, bytes);
            for (int i = 0; i < height; i++)
            {
                for (int k = 0; k < width; k++)
                {

                    UInt16 iVal1 = BitConverter.ToUInt16(inImg, i * width * 2 + k * 2); //get UInt16 data from array(inImg)

                    //below statements are for RGB
                    int iRGB = i * BmpData.Stride + (k * 3);
                    // Inverts the value: 0 maps to 255, which is white, and 65535 maps to 255 -
                    // 254 = 1, which is near black, because the division truncates.
                    rgbValues[iRGB] = (byte)((255 - (iVal1 * 255) / nBwRatio));
                    rgbValues[iRGB + 1] = rgbValues[iRGB];
                    rgbValues[iRGB + 2] = rgbValues[iRGB];
                }

            }
            // Writes the pixels back before UnlockBits, which must come before Save.
            System.Runtime.InteropServices.Marshal.Copy(rgbValues, 0, ptr, bytes);
            bmp.UnlockBits(BmpData);


            //save image file   
            try
            {
                bmp.Save(filename, System.Drawing.Imaging.ImageFormat.Bmp);   
            }
            catch (Exception ex)
            {
                // A save failure is reported through Messager.ShowError and not rethrown. The
                // bitmap is disposed either way.
                Messager.ShowError(null, ex);
            }
            finally
            {
                bmp.Dispose();
            }
        }
    }

}
