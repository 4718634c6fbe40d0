/*
 * Checks Init and LoadExam through the COM class, with one new folder serving as both exam and
 * data folder. Before a successful Init, calls are refused with INTERFACE_DISABLE. Init itself
 * rejects a wrong password with FAIL and an unknown language with LANGUAGE_NOT_SUPPORTED. A
 * successful Init sets Product and both versions and writes CRystalViewNetCOM.config with the
 * default settings. LoadExam then needs a readable, unchanged exam list.
 */
using System.IO;
using Alacrity1;
using Xunit;

namespace CRystalViewNetCOM.Tests
{
    public class ComTests
    {
        [Fact]
        public void InitChecksPasswordAndLanguageAndEnablesTheInterface()
        {
            string folder = Helpers.NewFolder();
            var com = new CRystalViewNetCOM { ExamFolder = folder, DataFolder = folder };
            int result = 0;

            Assert.Equal(1, Helpers.CloseWindows(() => result = com.LoadExam(folder)));
            Assert.Equal((int)ComReturn.INTERFACE_DISABLE, result);
            Assert.Equal(1, Helpers.CloseWindows(() => result = com.SetFlag(ComFlags.EXTRACT_IMAGE_ADDED, 1)));
            Assert.Equal((int)ComReturn.INTERFACE_DISABLE, result);

            Assert.Equal(1, Helpers.CloseWindows(() => result = com.Init("wrong", "ENU", 1)));
            Assert.Equal((int)ComReturn.FAIL, result);
            Assert.Equal(1, Helpers.CloseWindows(() => result = com.Init(Helpers.Password, "XYZ", 1)));
            Assert.Equal((int)ComReturn.LANGUAGE_NOT_SUPPORTED, result);

            // Only Init's result is checked here, not the count that CloseWindows gives.
            Helpers.CloseWindows(() => result = com.Init(Helpers.Password, "ESN", 7));
            Assert.Equal((int)ComReturn.SUCCESS, result);
            // A second Init on the same object succeeds as well.
            Assert.Equal((int)ComReturn.SUCCESS, com.Init(Helpers.Password, "ENU", 7));
            Assert.Equal(7, com.Product);
            Assert.Equal(typeof(AlacrityInterface).Assembly.GetName().Version.ToString(), com.AlacrityVersion);
            Assert.Equal("2.1.0.0", com.SegmentImageVersion);
            Assert.Equal((int)ComReturn.SUCCESS, com.SetFlag(ComFlags.EXTRACT_IMAGE_ADDED, 1));

            string settings = File.ReadAllText(Path.Combine(folder, "CRystalViewNetCOM.config"));
            Assert.Contains("ImgDetectLevel=\"500\"", settings);
            Assert.Contains("ExtImgMode=\"1\"", settings);
            Assert.Contains("BypassAlacrity=\"0\"", settings);
        }

        [Fact]
        public void LoadExamReadsTheExamListAndLogsTheStart()
        {
            string folder = Helpers.NewFolder();
            var com = new CRystalViewNetCOM { ExamFolder = folder, DataFolder = folder };
            Assert.Equal((int)ComReturn.SUCCESS, com.Init(Helpers.Password, "ENU", 1));
            int result = 0;

            // Before WriteExamList runs, the folder holds no exam list.
            Assert.Equal(1, Helpers.CloseWindows(() => result = com.LoadExam(folder)));
            Assert.Equal((int)ComReturn.EXAM_FILE_NOT_FOUND, result);

            string file = Helpers.WriteExamList(folder);
            Assert.Equal((int)ComReturn.SUCCESS, com.LoadExam(folder));
            Assert.Contains("CRystalViewNetCOM Started.", File.ReadAllText(Path.Combine(folder, "CRystalView.Log")));

            byte[] data = File.ReadAllBytes(file);
            // Flipping one bit of byte 270 is enough for BAD_EXAM_FILE, and so is an empty file,
            // which is not treated as a missing one.
            data[270] ^= 0x10;
            File.WriteAllBytes(file, data);
            Assert.Equal(1, Helpers.CloseWindows(() => result = com.LoadExam(folder)));
            Assert.Equal((int)ComReturn.BAD_EXAM_FILE, result);
            File.WriteAllBytes(file, new byte[0]);
            Assert.Equal(1, Helpers.CloseWindows(() => result = com.LoadExam(folder)));
            Assert.Equal((int)ComReturn.BAD_EXAM_FILE, result);
        }
    }
}
