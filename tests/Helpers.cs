using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace CRystalViewNetCOM.Tests
{
    static class Helpers
    {
        public const string Password = "PASSWORD_PLACEHOLDER";
        public const string Protocol = "Intraoral_Bitewing_Left";
        public const string ExamLines = "Intraoral,Bitewing,Left,1,2,1.0,50,1.0,-0.5,0.5,1\nIntraoral,Periapical,Upper,1,2,1.2,40,1.0,-0.5,0.5,0\n";

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cvn-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string WriteExamList(string folder)
        {
            string file = Path.Combine(folder, "CrystalView.exm");
            new Exams().SaveFile(file, ExamLines);
            return file;
        }

        public static void WriteSettings(string folder, int extImgMode, int bypassAlacrity)
        {
            File.WriteAllText(Path.Combine(folder, "CRystalViewNetCOM.config"),
                "<ApplicationSettings><Setting ImgDetectLevel=\"500\"/><Setting ExtImgMode=\"" + extImgMode +
                "\"/><Setting BypassAlacrity=\"" + bypassAlacrity + "\"/></ApplicationSettings>");
        }

        // A COM object as the host sets it up: folders, Init and LoadExam on a folder with the exam
        // list and the given settings.
        public static CRystalViewNetCOM Ready(string folder, int extImgMode = 1, int bypassAlacrity = 0)
        {
            WriteExamList(folder);
            WriteSettings(folder, extImgMode, bypassAlacrity);
            var com = new CRystalViewNetCOM { ExamFolder = folder, DataFolder = folder };
            Assert.Equal((int)ComReturn.SUCCESS, com.Init(Password, "ENU", 1));
            Assert.Equal((int)ComReturn.SUCCESS, com.LoadExam(folder));
            return com;
        }

        // The attribute block that the host hands to BeginExtractImages, as bytes.
        public static byte[] Attb(string protocol)
        {
            var attb = new ImgAttb { szProtocol = protocol };
            byte[] bytes = new byte[Marshal.SizeOf(attb)];
            GCHandle h = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(attb, h.AddrOfPinnedObject(), false);
            h.Free();
            return bytes;
        }

        // The sample at column x of a ramp scan.
        public static int Ramp(int x, int width)
        {
            return (int)((long)x * 65535 / (width - 1));
        }

        // A raw 16-bit little-endian scan whose samples rise from 0 on the left to 65535 on the right.
        public static void WriteRamp(string file, int width, int height)
        {
            byte[] row = new byte[width * 2];
            for (int x = 0; x < width; x++)
            {
                int v = Ramp(x, width);
                row[2 * x] = (byte)v;
                row[2 * x + 1] = (byte)(v >> 8);
            }
            using (var fs = new FileStream(file, FileMode.Create))
            {
                for (int y = 0; y < height; y++)
                    fs.Write(row, 0, row.Length);
            }
        }

        // Runs a call that opens modal windows; a Windows Forms timer looks at (seen) and closes each
        // window that opens. Returns how many it closed.
        public static int CloseWindows(Action call, Action<Form> seen = null)
        {
            int closed = 0;
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                    {
                        if (seen != null)
                            seen(f);
                        f.Close();
                        closed++;
                    }
                };
                timer.Start();
                call();
            }
            return closed;
        }
    }
}
