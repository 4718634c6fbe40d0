/*
 * Writes an exam list with Helpers.WriteExamList and reads it back with Exams.OpenFile. The test
 * checks the two protocols in file order, a float field and a string field, and that Clone keeps
 * the protocol. CalcCrc32 over the 9 bytes of "123456789" must give the standard check value, and
 * one bit flipped at byte 300 makes OpenFile return false.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace CRystalViewNetCOM.Tests
{
    public class ExamsTests
    {
        [Fact]
        public void ExamListRoundTripsAndRefusesAChangedByte()
        {
            string folder = Helpers.NewFolder();
            string file = Helpers.WriteExamList(folder);

            var exams = new Exams();
            Assert.True(exams.OpenFile(file));
            Assert.Equal(new[] { "Intraoral_Bitewing_Left", "Intraoral_Periapical_Upper" }, exams.lExam.Select(e => e.ExamProtocol));
            Assert.Equal(1.2f, exams.lExam[1].Contrast);
            Assert.Equal("High Contrast", exams.lExam[0].LUT);
            Assert.Equal("Intraoral_Bitewing_Left", exams.lExam[0].Clone().ExamProtocol);

            // the CRC is the standard CRC-32, as files from other writers have it
            Assert.Equal(0xCBF43926u, exams.CalcCrc32(System.Text.Encoding.ASCII.GetBytes("123456789"), 0, 9));

            byte[] data = File.ReadAllBytes(file);
            data[300] ^= 1;
            string changed = Path.Combine(folder, "changed.exm");
            File.WriteAllBytes(changed, data);
            Assert.False(new Exams().OpenFile(changed));
        }
    }
}
