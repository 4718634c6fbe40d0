/*
 * Tests the view path of the COM object prepared by Helpers.Ready. Each rejected LoadOrgImage call
 * opens one window and returns a specific error code. A valid load reports LOADING, PROCESSING and
 * DONE in that order, and BeginExtractImages answers busy while the image is loaded. ShowOrgImage
 * renders the ramp inverted, and closing its window unloads the image.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace CRystalViewNetCOM.Tests
{
    public class ViewTests
    {
        [Fact]
        public void LoadOrgImageProcessesTheScanAndShowOrgImageShowsItUntilClosed()
        {
            string folder = Helpers.NewFolder();
            var com = Helpers.Ready(folder);
            var states = new List<ComStatus>();
            com.OnStatus += (state, msg) => states.Add(state);
            string scan = Path.Combine(folder, "scan.raw");
            Helpers.WriteRamp(scan, 64, 32);
            int result = 0;

            // The file holds 32 rows of 64 samples (4096 bytes) but 31 rows (3968 bytes) are asked
            // for, so the size check fails.
            Assert.Equal(1, Helpers.CloseWindows(() => result = com.LoadOrgImage(scan, Helpers.Protocol, 64, 31)));
            Assert.Equal((int)ComReturn.INVALID_DATA_FILE, result);
            Assert.Equal(1, Helpers.CloseWindows(() => result = com.LoadOrgImage(scan + ".x", Helpers.Protocol, 64, 32)));
            Assert.Equal((int)ComReturn.DATA_FILE_NOT_FOUND, result);
            Assert.Equal(1, Helpers.CloseWindows(() => result = com.LoadOrgImage(scan, "Chest_PA_AP", 64, 32)));
            Assert.Equal((int)ComReturn.INVALID_EXAM_TYPE, result);
            Assert.False(com.IsOrgImageLoaded);

            // The upper-cased protocol is still accepted, so the test expects protocol matching to
            // ignore case.
            Assert.Equal((int)ComReturn.SUCCESS, com.LoadOrgImage(scan, Helpers.Protocol.ToUpper(), 64, 32));
            Assert.Equal(new[] { ComStatus.LOADING, ComStatus.PROCESSING, ComStatus.DONE }, states.ToArray());
            Assert.True(com.IsOrgImageLoaded);
            Assert.Equal(1, Helpers.CloseWindows(() => result = com.BeginExtractImages(false, scan, Helpers.Attb(Helpers.Protocol))));
            Assert.Equal((int)ComReturn.NETCOM_BUSY, result);

            // the lowest value shows white, the highest black
            Bitmap shown = null;
            // The seen callback captures the window's first control before the timer closes the
            // window, so the rendered pixels outlive it.
            Assert.Equal(1, Helpers.CloseWindows(() => result = com.ShowOrgImage(), f =>
            {
                Control viewer = f.Controls[0];
                shown = new Bitmap(viewer.Width, viewer.Height);
                viewer.DrawToBitmap(shown, new Rectangle(0, 0, viewer.Width, viewer.Height));
            }));
            Assert.Equal((int)ComReturn.SUCCESS, result);
            // Column 1 of the ramp is near 0 and should show white.
            Assert.Equal(Color.FromArgb(255, 255, 255).ToArgb(), shown.GetPixel(1, shown.Height / 2).ToArgb());
            Assert.Equal(Color.FromArgb(0, 0, 0).ToArgb(), shown.GetPixel(shown.Width - 2, shown.Height / 2).ToArgb());
            Color middle = shown.GetPixel(shown.Width / 2, shown.Height / 2);
            // The centre sample is about 32767, so the grey should sit near 128.
            Assert.InRange(middle.R, 100, 155);

            // Closing the viewer window unloads the image, which frees BeginExtractImages to reach
            // its file check.
            Assert.False(com.IsOrgImageLoaded);
            Assert.Equal(1, Helpers.CloseWindows(() => result = com.BeginExtractImages(false, "none.raw", Helpers.Attb(Helpers.Protocol))));
            Assert.Equal((int)ComReturn.DATA_FILE_NOT_FOUND, result);
            Assert.Equal((int)ComReturn.SUCCESS, com.EndExtractImages());
        }
    }
}
