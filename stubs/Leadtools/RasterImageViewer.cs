// Stand-in for the LEADTOOLS viewer control (namespace Leadtools.WinForms): paints its Image in the
// window-levelled colours, scaled to fit the control.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Leadtools.WinForms
{
    /// <summary>
    /// Builds its bitmap once, when Image is set, from the window-level colours or else each
    /// sample's high byte, stretched over the control; changes made to that image later show only
    /// after Image is set again.
    /// </summary>
    public class RasterImageViewer : Control
    {
        private RasterImage image;
        private Bitmap bitmap;

        public RasterImageViewer()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public RasterImage Image
        {
            get { return image; }
            set
            {
                image = value;
                if (bitmap != null)
                    bitmap.Dispose();
                bitmap = image == null ? null : ToBitmap(image);
                Invalidate();
            }
        }

        private static Bitmap ToBitmap(RasterImage img)
        {
            Bitmap bmp = new Bitmap(img.Width, img.Height, PixelFormat.Format24bppRgb);
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.WriteOnly, bmp.PixelFormat);
            byte[] row = new byte[data.Stride];
            for (int y = 0; y < img.Height; y++)
            {
                for (int x = 0; x < img.Width; x++)
                {
                    int i = y * img.Width + x;
                    RasterColor c;
                    if (img.Shades != null)
                        c = img.Shades[i];
                    else
                        c.R = c.G = c.B = (byte)(img.Pixels[i] >> 8);
                    row[x * 3] = c.B;
                    row[x * 3 + 1] = c.G;
                    row[x * 3 + 2] = c.R;
                }
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
            }
            bmp.UnlockBits(data);
            return bmp;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            e.Graphics.PixelOffsetMode = PixelOffsetMode.Half;
            if (bitmap != null)
                e.Graphics.DrawImage(bitmap, ClientRectangle);
        }
    }
}
