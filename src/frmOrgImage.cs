using System.Drawing;
using System.Windows.Forms;
using Leadtools;
using Leadtools.WinForms;

namespace CRystalViewNetCOM
{
    // The dialog that shows the loaded scan. Closing it ends the view task of its Main.
    class frmOrgImage : Form
    {
        private readonly Main _main;
        private readonly RasterImageViewer _viewer = new RasterImageViewer();

        public frmOrgImage(Main main)
        {
            _main = main;
            Text = "CRystalViewNetCOM";
            ClientSize = new Size(800, 600);
            _viewer.Dock = DockStyle.Fill;
            Controls.Add(_viewer);
            FormClosed += delegate { _main.EndLoadOrgImage(); };
        }

        // Keeps its own copy: the caller disposes its image after the call.
        public void LoadImage(RasterImage img)
        {
            if (_viewer.Image != null)
                _viewer.Image.Dispose();
            _viewer.Image = img.Clone();
        }
    }
}
