/*
 * Calls the native SegmentImage.dll and the Windows version.dll. SegmentImageProcess pins a
 * managed byte buffer and passes it to SegmentImageGetEIV as 16-bit pixels. It then copies the EIV
 * that the native call writes back into the ref argument. GetVersion reads the FileVersion string
 * of SegmentImage.dll.
 */
using System;
using System.Runtime.InteropServices;

namespace CRystalViewNetCOM
{
    [ComVisible(false)]
    class SegmentImageInterface
    {
        [DllImport("SegmentImage.dll")]
        unsafe public static extern bool SegmentImageGetEIV(ushort* image, int width, int height, int resolution, bool isTSeries, int* EIV);

        [DllImport("version.dll")]
        public static extern bool GetFileVersionInfo(string sFileName, int handle, int size, byte[] infoBuffer);

        [DllImport("version.dll")]
        public static extern int GetFileVersionInfoSize(string sFileName, out int handle);

        [DllImport("version.dll")]
        public static extern bool VerQueryValue(byte[] pBlock, string pSubBlock, out IntPtr pValue, out uint len);

        [DllImport("version.dll")]
        unsafe public static extern bool VerQueryValue(byte[] pBlock, string pSubBlock, out short* pValue, out uint len);

        /// <summary>
        /// Reads the FileVersion of SegmentImage.dll from its version resource, in the language and
        /// code page of its first translation. Returns 0 on success.
        /// </summary>
        unsafe public int GetVersion(out string szVersion)
        {
            szVersion = null;
            int handle;
            // A size of 0 means the DLL or its version resource could not be read; this is
            // reported as 1.
            int size = GetFileVersionInfoSize("SegmentImage.dll", out handle);
            if (size <= 0)
                return 1;

            byte[] info = new byte[size];
            short* translation;
            IntPtr value;
            uint len;
            // The values point into the block, so it stays pinned while they are read.
            fixed (byte* block = info)
            {
                if (!GetFileVersionInfo("SegmentImage.dll", handle, size, info)
                    || !VerQueryValue(info, "\\VarFileInfo\\Translation", out translation, out len) || len < 4)
                    return 2;

                // The translation pair is a language id and a code page, formatted as eight hex
                // digits; 0x0409 and 0x04B0 give \StringFileInfo\040904B0\FileVersion.
                string subBlock = string.Format("\\StringFileInfo\\{0:X4}{1:X4}\\FileVersion", translation[0], translation[1]);
                if (!VerQueryValue(info, subBlock, out value, out len))
                    return 3;
                szVersion = Marshal.PtrToStringAnsi(value);
            }
            return 0;
        }

        unsafe public bool SegmentImageProcess(byte[] image, int width, int height, int resolution, bool isTSeries, ref int nEIV)
        {
            fixed (byte* imagePtr = image)
            {
                // Bytes are read as ushort pixels in machine byte order, so the buffer needs at
                // least width × height × 2 bytes; its length is not checked here.
                ushort* usImage = (ushort*)imagePtr;
                int outEIV = 0;
                // Integer division by 25, so both 250 and 260 give 10.
                int nDPI = resolution / 25;
                bool ret = SegmentImageGetEIV(usImage, width, height, nDPI, isTSeries, &outEIV);

                nEIV = outEIV;
                return ret;
            }
        }
    }

}
