/*
 * Drives extraction through the COM class on raw scans written by Helpers. These are a 4954 x 2362
 * plate at 300 dpi and a 9910 x 4726 plate at 600 dpi, each giving eight images, plus a 9602 x
 * 8340 T220 scan giving eleven wrap areas. Each image is taken with Extract, which needs
 * BeginExtractImages to have succeeded and checks the event, the pixel range and the attribute
 * sizes. The ExtImgMode and BypassAlacrity arguments of Ready are varied to check how areas are
 * judged and bypassed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace CRystalViewNetCOM.Tests
{
    public class ExtractTests
    {
        /// <summary>
        /// Sizes from each OnNewImage event, as attribute bytes then pixel bytes; Extract clears
        /// the list before each image.
        /// </summary>
        private readonly List<int[]> newImages = new List<int[]>();

        private CRystalViewNetCOM Ready(string folder, int extImgMode = 1, int bypassAlacrity = 0)
        {
            var com = Helpers.Ready(folder, extImgMode, bypassAlacrity);
            com.OnNewImage += (attbSize, pixelSize) => newImages.Add(new[] { attbSize, pixelSize });
            return com;
        }

        // Extracts image n, checks that OnNewImage told the sizes of what GetExtractedImage hands out,
        // and returns the attributes and the 16-bit pixels.
        private ImgAttb Extract(CRystalViewNetCOM com, int n, out ushort[] pixels)
        {
            // Starting from -1 proves that ExtractImage writes 0 into the status rather than
            // leaving it unchanged.
            int status = -1;
            newImages.Clear();
            Assert.Equal((int)ComReturn.SUCCESS, com.ExtractImage(n, ref status));
            Assert.Equal(0, status);
            object attb = null, data = null;
            Assert.Equal((int)ComReturn.SUCCESS, com.GetExtractedImage(ref attb, ref data));
            byte[] attbBytes = (byte[])attb, bytes = (byte[])data;
            // Single requires exactly one OnNewImage during this extraction, and its sizes must
            // match the arrays handed out.
            Assert.Equal(new[] { attbBytes.Length, bytes.Length }, newImages.Single());
            pixels = new ushort[bytes.Length / 2];
            Buffer.BlockCopy(bytes, 0, pixels, 0, bytes.Length);
            // A maximum from 1 to 4095 means the pixels are 12-bit and not all black.
            Assert.InRange(pixels.Max(), 1, 4095);
            var result = (ImgAttb)Main.ByteArrayToObject(ref attbBytes, typeof(ImgAttb));
            // Rows times columns must equal the pixel count, so the attributes describe this very
            // buffer.
            Assert.Equal(pixels.Length, result.nImgRows * result.nImgCols);
            return result;
        }

        [Fact]
        public void PlatesGiveTheirEightImages()
        {
            string folder = Helpers.NewFolder();
            var com = Ready(folder);
            byte[] attb = Helpers.Attb(Helpers.Protocol);
            ushort[] pixels;
            int result = 0, status = 0;

            Assert.Equal(1, Helpers.CloseWindows(() => result = com.ExtractImage(0, ref status)));
            Assert.Equal((int)ComReturn.NETCOM_BUSY, result);

            Helpers.WriteRamp(Path.Combine(folder, "plate300.raw"), 4954, 2362);
            Assert.Equal((int)ComReturn.SUCCESS, com.BeginExtractImages(false, "plate300.raw", attb));
            var sizes = new List<string>();
            for (int n = 0; n < 8; n++)
            {
                ImgAttb a = Extract(com, n, out pixels);
                sizes.Add(a.nImgRows + "x" + a.nImgCols + " " + a.szCassetteSize);
                Assert.True(File.Exists(Path.Combine(folder, "TmpImage" + n + ".bmp")));
                if (n == 0)
                {
                    // image 0 starts at column 3636 of the scan; its exposure is the mean of its pixels
                    Assert.Equal(Helpers.Ramp(3636, 4954) >> 4, pixels[0]);
                    // The exposure is the mean of the unshifted 16-bit values, taken over the 472
                    // columns only. This equals the mean of all pixels because Ramp depends only
                    // on the column.
                    Assert.Equal(Enumerable.Range(3636, 472).Sum(x => (long)Helpers.Ramp(x, 4954)) / 472, long.Parse(a.szRelativeXRayExpo));
                }
            }
            Assert.Equal(new[] { "348x472 IO 2", "348x472 IO 2", "348x472 IO 2", "348x472 IO 2", "244x400 IO 0", "244x400 IO 0", "652x880 IO 4", "2308x2760 Panel" }, sizes);
            // Plate images are numbered 0 to 7, so 8 is one past the end.
            Assert.Equal(1, Helpers.CloseWindows(() => result = com.ExtractImage(8, ref status)));
            Assert.Equal((int)ComReturn.INVALID_IMG_NUMBER, result);
            Assert.Equal((int)ComReturn.SUCCESS, com.EndExtractImages());

            // 600 dpi: the panel is halved to 300 dpi
            Helpers.WriteRamp(Path.Combine(folder, "plate600.raw"), 9910, 4726);
            Assert.Equal((int)ComReturn.SUCCESS, com.BeginExtractImages(false, "plate600.raw", attb));
            ImgAttb panel = Extract(com, 7, out pixels);
            Assert.Equal(2308, panel.nImgRows);
            Assert.Equal(2760, panel.nImgCols);
            // The pixel spacing is 25.4 mm over 300 dpi, about 0.0847 mm, written twice with a
            // backslash between, in the current culture's number format.
            string spacing = (25.4f / 300.0f).ToString();
            Assert.Equal(spacing + "\\" + spacing, panel.szPixelSpacing);
            // The first panel pixel averages 600 dpi columns 8 and 9, the pair that becomes column
            // 4 at 300 dpi, then shifts the result to 12 bits.
            Assert.Equal((Helpers.Ramp(8, 9910) + Helpers.Ramp(9, 9910)) / 2 >> 4, pixels[0]);
            com.EndExtractImages();

            // A protocol missing from the exam list gives INVALID_EXAM_TYPE, and a 1000-byte file,
            // far short of a plate, gives INVALID_DATA_FILE.
            Assert.Equal(1, Helpers.CloseWindows(() => result = com.BeginExtractImages(false, "plate300.raw", Helpers.Attb("Chest_PA_AP"))));
            Assert.Equal((int)ComReturn.INVALID_EXAM_TYPE, result);
            File.WriteAllBytes(Path.Combine(folder, "short.raw"), new byte[1000]);
            Assert.Equal(1, Helpers.CloseWindows(() => result = com.BeginExtractImages(false, "short.raw", attb)));
            Assert.Equal((int)ComReturn.INVALID_DATA_FILE, result);
            com.EndExtractImages();

            // ExtImgMode 2 takes every area as invalid; BypassAlacrity 1 still gives 12-bit pixels
            com = Ready(folder, 2, 0);
            Assert.Equal((int)ComReturn.SUCCESS, com.BeginExtractImages(false, "plate300.raw", attb));
            Assert.Equal((int)ComReturn.SUCCESS, com.ExtractImage(0, ref status));
            // An area taken as invalid still gives SUCCESS, with status IMAGE plus NOPROCESSING:
            // 0x100 + 0x200 = 0x300.
            Assert.Equal((int)(ALCDLLRETURN.IMAGE + (int)ALCDLLRETURN.NOPROCESSING), status);
            com.EndExtractImages();
            com = Ready(folder, 1, 1);
            Assert.Equal((int)ComReturn.SUCCESS, com.BeginExtractImages(false, "plate300.raw", attb));
            Extract(com, 0, out pixels);
            Assert.Equal(Helpers.Ramp(3636, 4954) >> 4, pixels[0]);
            com.EndExtractImages();
            Ready(folder);
        }

        [Fact]
        public void PlateAreasAreValidatedAndAlignedToTheExposure()
        {
            // a 300 dpi plate, dark but for an exposed 500 x 400 area from (3646, 120): image 0's
            // nominal area starts at (3636, 115)
            string folder = Helpers.NewFolder();
            byte[] plate = new byte[4954 * 2362 * 2];
            for (int y = 120; y < 520; y++)
                for (int x = 3646; x < 4146; x++)
                    plate[(y * 4954 + x) * 2 + 1] = 0x40;
            File.WriteAllBytes(Path.Combine(folder, "plate.raw"), plate);
            File.WriteAllBytes(Path.Combine(folder, "dark.raw"), new byte[plate.Length]);
            byte[] attb = Helpers.Attb(Helpers.Protocol);
            int status = 0;
            ushort[] pixels;

            // ExtImgMode 3 judges by the detect level without moving the area
            var com = Ready(folder, 3, 0);
            // With nothing exposed, mode 3 takes image 0 as invalid, giving status 0x300.
            Assert.Equal((int)ComReturn.SUCCESS, com.BeginExtractImages(false, "dark.raw", attb));
            Assert.Equal((int)ComReturn.SUCCESS, com.ExtractImage(0, ref status));
            Assert.Equal((int)(ALCDLLRETURN.IMAGE + (int)ALCDLLRETURN.NOPROCESSING), status);
            com.EndExtractImages();
            Assert.Equal((int)ComReturn.SUCCESS, com.BeginExtractImages(false, "plate.raw", attb));
            Extract(com, 0, out pixels);
            // The area overlaps the exposure, so it passes, but it stays at (3636, 115), so its
            // first pixel is still dark.
            Assert.Equal(0, pixels[0]);
            com.EndExtractImages();

            // other modes also move a valid area onto the exposure's edges
            com = Ready(folder, 0, 0);
            Assert.Equal((int)ComReturn.SUCCESS, com.BeginExtractImages(false, "plate.raw", attb));
            Extract(com, 0, out pixels);
            // Once moved onto the exposure, the 348 x 472 area lies inside the 400 x 500 bright
            // block, so even its darkest pixel is 0x4000 >> 4 = 1024.
            Assert.Equal(0x4000 >> 4, pixels.Min());
            com.EndExtractImages();
            Ready(folder);
        }

        [Fact]
        public void T220PlateGivesItsElevenWrapAreas()
        {
            string folder = Helpers.NewFolder();
            var com = Ready(folder);
            byte[] attb = Helpers.Attb(Helpers.Protocol);
            ushort[] pixels;
            int result = 0, status = 0;
            Helpers.WriteRamp(Path.Combine(folder, "t220.raw"), 9602, 8340);

            Assert.Equal(1, Helpers.CloseWindows(() => result = com.BeginExtractImages(true, "t220.raw", Helpers.Attb("Chest_PA_AP"))));
            Assert.Equal((int)ComReturn.INVALID_EXAM_TYPE, result);
            File.WriteAllBytes(Path.Combine(folder, "short.raw"), new byte[1000]);
            Assert.Equal(1, Helpers.CloseWindows(() => result = com.BeginExtractImages(true, "short.raw", attb)));
            Assert.Equal((int)ComReturn.INVALID_DATA_FILE, result);

            // without the wrap layout in the exam folder
            Assert.Equal((int)ComReturn.SUCCESS, com.BeginExtractImages(true, "t220.raw", attb));
            // BeginExtractImages succeeded without the layout; only ExtractImage needs it, and
            // here it returns DATA_FILE_NOT_FOUND.
            Assert.Equal(1, Helpers.CloseWindows(() => result = com.ExtractImage(0, ref status)));
            Assert.Equal((int)ComReturn.DATA_FILE_NOT_FOUND, result);

            // The layout is copied from the test's base directory, after which the same task
            // extracts all eleven areas without a new BeginExtractImages.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IxsavanWraps.xml"), Path.Combine(folder, "IxsavanWraps.xml"));
            var names = new List<string>();
            for (int n = 0; n < 11; n++)
            {
                ImgAttb a = Extract(com, n, out pixels);
                names.Add(a.szCassetteSize);
                if (n == 0)
                {
                    // area 0: 2.5 x 7.0 in, from (0.7 - 0.6125) in across and 0.1 in down
                    Assert.Equal(1500, a.nImgRows);
                    Assert.Equal(4200, a.nImgCols);
                    Assert.Equal(Helpers.Ramp(52, 9602) >> 4, pixels[0]);
                }
            }
            Assert.Equal(new[] { "Panel 2.5x7", "Panel 4x8", "IO 4", "IO 4", "Panel 3x6", "IO 2", "IO 2", "IO 2", "IO 2", "IO 1", "IO 1" }, names);
            Assert.Equal((int)ComReturn.SUCCESS, com.EndExtractImages());
        }
    }
}
