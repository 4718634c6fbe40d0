// Example host: plays the part of the CRystalView program, which creates the library through COM.
//   Example PASSWORD EXAMFOLDER DATAFOLDER view FILE EXAMTYPE WIDTH HEIGHT
//   Example PASSWORD EXAMFOLDER DATAFOLDER extract FILE PROTOCOL [t220]
using System;
using System.Runtime.InteropServices;
using CRystalViewNetCOM;

/// <summary>
/// Runs the library from the command line as its COM host would. It sets both folders, prints each
/// status and new-image event, then calls Init and LoadExam. Only after both succeed does it take
/// either the view path or the extract path. The extract path must call BeginExtractImages before
/// ExtractImage and GetExtractedImage, and it ends with EndExtractImages. The exit code is 2 for
/// bad arguments, 1 when a checked call fails and 0 otherwise.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        // View needs exactly eight arguments and extract needs six or seven, the seventh being
        // t220; any other count prints the usage.
        bool view = args.Length == 8 && args[3] == "view";
        bool extract = (args.Length == 6 || args.Length == 7) && args[3] == "extract";
        if (!view && !extract)
        {
            Console.WriteLine("usage: Example PASSWORD EXAMFOLDER DATAFOLDER (view FILE EXAMTYPE WIDTH HEIGHT | extract FILE PROTOCOL [t220])");
            return 2;
        }

        var com = new CRystalViewNetCOM.CRystalViewNetCOM { ExamFolder = args[1], DataFolder = args[2] };
        com.OnStatus += (state, msg) => Console.WriteLine("OnStatus: " + state + ": " + msg);
        com.OnNewImage += (attbSize, pixelSize) => Console.WriteLine("OnNewImage: " + attbSize + " attribute bytes, " + pixelSize + " pixel bytes");

        if (Report("Init", com.Init(args[0], "ENU", 1)))
            return 1;
        Console.WriteLine("AlacrityVersion: " + com.AlacrityVersion);
        Console.WriteLine("SegmentImageVersion: " + com.SegmentImageVersion);
        if (Report("LoadExam", com.LoadExam(args[1])))
            return 1;

        if (view)
        {
            if (Report("LoadOrgImage", com.LoadOrgImage(args[4], args[5], int.Parse(args[6]), int.Parse(args[7]))))
                return 1;
            return Report("ShowOrgImage", com.ShowOrgImage()) ? 1 : 0;
        }

        bool t220 = args.Length == 7 && args[6] == "t220";
        // The attribute block is an ImgAttb marshalled into a byte array of its native size, with
        // only szProtocol set; the array is pinned just while StructureToPtr writes into it.
        byte[] attb = new byte[Marshal.SizeOf(typeof(ImgAttb))];
        GCHandle pin = GCHandle.Alloc(attb, GCHandleType.Pinned);
        Marshal.StructureToPtr(new ImgAttb { szProtocol = args[5] }, pin.AddrOfPinnedObject(), false);
        pin.Free();
        if (Report("BeginExtractImages", com.BeginExtractImages(t220, args[4], attb)))
            return 1;
        // A T220 plate has eleven areas, numbered 0 to 10; other plates give eight images.
        for (int n = 0; n < (t220 ? 11 : 8); n++)
        {
            int status = 0;
            // A failing ExtractImage is reported but does not end the loop; a non-zero status,
            // such as the IMAGE and NOPROCESSING flags added together, skips that image.
            Report("ExtractImage " + n, com.ExtractImage(n, ref status));
            Console.WriteLine("  retStatus: " + status);
            object a = null, data = null;
            if (status != 0 || Report("GetExtractedImage", com.GetExtractedImage(ref a, ref data)))
                continue;
            byte[] bytes = (byte[])a;
            pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            var img = (ImgAttb)Marshal.PtrToStructure(pin.AddrOfPinnedObject(), typeof(ImgAttb));
            pin.Free();
            Console.WriteLine("  rows " + img.nImgRows + ", columns " + img.nImgCols + ", cassette " + img.szCassetteSize +
                ", relative exposure " + img.szRelativeXRayExpo + ", pixel spacing " + img.szPixelSpacing +
                "; " + bytes.Length + " attribute bytes, " + ((byte[])data).Length + " pixel bytes");
        }
        return Report("EndExtractImages", com.EndExtractImages()) ? 1 : 0;
    }

    // Prints a call's result by its ComReturn name; true when it failed.
    static bool Report(string call, int result)
    {
        Console.WriteLine(call + ": " + (ComReturn)result);
        return result != (int)ComReturn.SUCCESS;
    }
}
