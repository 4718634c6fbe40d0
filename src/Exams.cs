/*
 * Reads and writes an exam list stored as a 256-byte header followed by the list's text. The whole
 * buffer goes through Utils.Encrypt before writing and through Utils.Decrypt after reading.
 * OpenFile first calls IsValidFile, which checks the length and CRC, takes the market from the
 * header and splits the text into lines held in strItems. OpenFile then turns each line that
 * passes ValidateExamString into an ExamType in lExam. SaveFile builds the same layout, and
 * eMarket is shared: IsValidFile may set it and SaveFile writes it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace CRystalViewNetCOM
{
    [ComVisible(false)]
    class Exams
    {
        /// <summary>
        /// Written at header offset 8 by SaveFile. IsValidFile treats version 1 as the Human market
        /// and version 2 as carrying the market at offset 10; any other version leaves eMarket
        /// unchanged.
        /// </summary>
        private readonly ushort FileVersion = 2;

        public List<ExamType> lExam = new List<ExamType>();

        MARKET eMarket = MARKET.Human;

        private const string ACT_FILE = "\\ExamType.Act";
        byte[] bHeader;
        /// <summary>
        /// Split on '\n' only, so a CRLF line keeps its '\r', and a trailing newline yields an
        /// empty last item, which ValidateExamString rejects.
        /// </summary>
        string[] strItems;
        private string errMsg;

        public MARKET Market
        {
            get { return eMarket; }
            set { eMarket = value; }
        }
        [ComVisible(false)]
        public enum MARKET
        {
            Unknown = 0,
            Human = 1,
            Vet = 2
        }

        [ComVisible(false)]
        public enum ExtType
        {
            Bad = 0,
            EXM = 1,
            ACT = 2,

        }

        /// <summary>
        /// On failure lExam is left untouched; on success it is replaced, bad lines are skipped
        /// silently, and true is returned even if no line survives.
        /// </summary>
        public bool OpenFile(string strFile)
        {
            if (IsValidFile(strFile))
            {
                lExam.Clear();

                for (int i = 0; i < strItems.Length; i++)
                {
                    if (ValidateExamString(strItems[i]))
                    {
                        ExamType examType = new ExamType(strItems[i]);

                        lExam.Add(examType);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// A line is kept only if it is not empty, has exactly ExamType.MaxToken comma-separated
        /// fields, and its first three fields joined by underscores are shorter than 192
        /// characters. For example, "A", "B" and "C" give "A_B_C", length 5.
        /// </summary>
        private bool ValidateExamString(string szInputExam)
        {
            bool isValid = true;

            int iTokenCount = Utils.FindNumOfOccuranceOf(szInputExam, ',') + 1;

            if (szInputExam.Length == 0)
            {
                isValid = false;
            }
            else if (iTokenCount != ExamType.MaxToken)
            {
                isValid = false;
            }
            else
            {
                // The field count was already checked, so the limit never merges fields; indexing
                // token[2] needs MaxToken to be at least 3.
                string[] token = szInputExam.Split(",".ToCharArray(), ExamType.MaxToken);

                string szName = token[0] + "_" + token[1] + "_" + token[2];

                if (szName.Length >= 192)
                {
                    isValid = false;
                }
            }
            return isValid;
        }


        /// <summary>
        /// Layout: CRC32 at bytes 0–3, covered length at 4–7, version at 8–9, market at 10–11,
        /// zeros to 255, text from 256. For 100 bytes of text the buffer is 356 bytes, and the CRC
        /// covers bytes 4 to 355, a length of 352. Length, version and market are written before
        /// the CRC because they lie inside its range.
        /// </summary>
        public void SaveFile(string strSaveFile, string strData)
        {
            Encoding encType = Encoding.Default;

            byte[] szData = encType.GetBytes(strData);

            uint fileLength = (uint)szData.Length + 256;
            byte[] FileData = new Byte[fileLength];
            Array.Clear(FileData, 0, 256);
            Array.Copy(szData, 0, FileData, 256, szData.Length);

            ushort market = (ushort)eMarket;
            Array.Copy(BitConverter.GetBytes(market), 0, FileData, 10, 2); // 2 bytes for market
            Array.Copy(BitConverter.GetBytes(FileVersion), 0, FileData, 8, 2); // 2 bytes for file version
            uint crcLength = fileLength - 4;
            Array.Copy(BitConverter.GetBytes(crcLength), 0, FileData, 4, 4); // 4 bytes for data length

            uint crc = CalcCrc32(FileData, 4, crcLength);

            Array.Copy(BitConverter.GetBytes(crc), 0, FileData, 0, 4); // first 4 bytes are CRC

            byte[] encData = Utils.Encrypt(FileData);

            File.WriteAllBytes(strSaveFile, encData);
        }

        /// <summary>
        /// Writes the text alone, without header, CRC or encryption, so the result is not in the
        /// layout IsValidFile reads.
        /// </summary>
        public void SaveTextFile(string strSaveFile, string strData)
        {
            File.WriteAllText(strSaveFile, strData, System.Text.Encoding.Default);
        }

        public void ResetList()
        {
            ExamType empty = new ExamType();
            lExam.Clear();
        }

        /// <summary>
        /// Matches by substring of the lower-cased extension and tests "act" before "exm". A name
        /// without an extension is rewritten in place through the ref parameter, so "list" becomes
        /// "list.exm".
        /// </summary>
        public ExtType IsAcceptedExtension(ref string fileName)
        {
            ExtType type;

            string szExt = Path.GetExtension(fileName);
            szExt = szExt.ToLower();

            if (szExt.IndexOf("act") > -1)
                type = ExtType.ACT;
            else if (szExt.IndexOf("exm") > -1)
                type = ExtType.EXM;
            else if (szExt.Length == 0)
            {
                fileName = Path.ChangeExtension(fileName, ".exm");
                type = ExtType.EXM; // no extension, add .exm
            }
            else
                type = ExtType.Bad;

            return type;
        }

        /// <summary>
        /// The file must exist. A name without an extension is accepted unread, and so is an "exm"
        /// file. An "act" file is accepted only if its first line passes ExamType.IsValidToken, so
        /// an empty one is refused.
        /// </summary>
        public bool IsAcceptedFile(string fileName)
        {
            if (!File.Exists(fileName)) return false;

            string szExt = Path.GetExtension(fileName);
            szExt = szExt.ToLower();

            if (szExt.Length == 0) return true; // If the file has no extension, we don't care

            if (szExt.IndexOf("act") > -1)
            {
                using (StreamReader sr = File.OpenText(fileName))
                {
                    string input = "";
                    if ((input = sr.ReadLine()) != null)
                    {
                        return ExamType.IsValidToken(input);
                    }
                }

            }
            else if (szExt.IndexOf("exm") > -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// strItems, bHeader and eMarket change only after every check passes; each failure sets
        /// errMsg and returns false.
        /// </summary>
        public bool IsValidFile(string fileName)
        {
            if (!File.Exists(fileName)) return false;

            byte[] fileData = File.ReadAllBytes(fileName);

            byte[] DecFileData = Utils.Decrypt(fileData);

            // A file shorter than the 256-byte header is no exam list.
            if (DecFileData.Length < 256)
            {
                errMsg = fileName + " is corrupted, the file size does not match!!!";
                return false;
            }

            uint storedCrc = BitConverter.ToUInt32(DecFileData, 0);
            uint crcDataLen = BitConverter.ToUInt32(DecFileData, 4);
            ushort fileVersion = BitConverter.ToUInt16(DecFileData, 8);
            ushort market = BitConverter.ToUInt16(DecFileData, 10);

            System.IO.FileInfo fi = new FileInfo(fileName);
            // The size on disk must equal the stored length plus the 4 CRC bytes: a file saved
            // with 100 bytes of text stores 352 and must be 356 bytes long.
            if (fi.Length != crcDataLen + 4)
            {
                errMsg = fileName + " is corrupted, the file size does not match!!!";
                return false;
            }
            uint crc32 = CalcCrc32(DecFileData, 4, crcDataLen);
            if (crc32 != storedCrc)
            {
                errMsg = fileName + " is corrupted, the CRC does not match!!!";
                return false;
            }

            bHeader = new byte[256];
            Array.Copy(DecFileData, bHeader, 256);

            if (fileVersion == 1)
            {
                eMarket = MARKET.Human;
            }
            else if (fileVersion == 2)
            {
                eMarket = (MARKET)market;
            }

            byte[] tempData = new byte[fi.Length - 256];
            Array.Copy(DecFileData, 256, tempData, 0, fi.Length - 256);
            Encoding encType = Encoding.Default;
            string str = encType.GetString(tempData);
            strItems = str.Split('\n');

            return true;
        }

        /// <summary>
        /// Copies crcLen bytes from idx into a new array and pins it for the native call.
        /// Array.Copy throws if idx plus crcLen runs past rawData.
        /// </summary>
        public unsafe uint CalcCrc32(byte[] rawData, uint idx, uint crcLen)
        {
            CppUtil.Crc32 crc = new CppUtil.Crc32();
            byte[] crcByteData = new byte[crcLen];

            Array.Copy(rawData, idx, crcByteData, 0, crcLen);

            fixed (byte* p = crcByteData)
            {
                return crc.CalcCrc32(p, (int)crcLen);
            }
        }
    }

}
