/*
 * Loads two kinds of raw 16-bit grayscale images, runs them through the Alacrity processing
 * interface with settings from a matching exam protocol, and hands the results to the owning COM
 * object. One path loads a whole image file, builds an inverted grey lookup table, and shows it in
 * a dialog. The other path reads a large multi-device file once, then cuts out one device area per
 * call, segments it for an exposure value, processes it, and serializes its attribute structure
 * for the caller. The curTask field lets only one of these two paths be active at a time. LoadExam
 * must run first because both paths search the loaded exam list.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using Leadtools;
using Leadtools.Codecs;
using Leadtools.ImageProcessing.Core;
using System.Windows.Forms;
using System.Timers;
using System.Runtime.InteropServices;
using Alacrity1;
using Controller;

namespace CRystalViewNetCOM
{
    class Main
    {
        /// <summary>
        /// Shared by every instance; the constructor loads it from the parent's exam folder, and
        /// the extraction code reads its BypassAlacrity flag.
        /// </summary>
        static public DllSetting dllSetting = new DllSetting();

        /// <summary>
        /// File name joined to the exam folder in LoadExam; if that file is missing, LoadExam
        /// returns EXAMINVALID.
        /// </summary>
        readonly string EXAMTYPE_FILE = "CrystalView.exm";

        AlacrityInterface AlcIntf = new AlacrityInterface();
        SegmentImageInterface SegImgIntf = new SegmentImageInterface();

        public static string DataFolder;

        /// <summary>
        /// Static flag set back to true before each extraction begins and before each device area
        /// is extracted.
        /// </summary>
        static public bool bTestValidImage = true;
        /// <summary>
        /// Set by BeginExtractImages and read by ExtractImage to choose between the wrap-file
        /// layout and the fixed-coordinate layout.
        /// </summary>
        static public bool ExtT220 { get; set; }

        Exams _exam = new Exams();

        MinMaxBitsCommand _minMaxBits = new MinMaxBitsCommand();
        MinMaxValuesCommand _minMaxValues = new MinMaxValuesCommand();
        /// <summary>
        /// Filled in by LoadOrgImage before the codec loads; _codecs_LoadInformation reads _width
        /// and _height because the raw stream has no header.
        /// </summary>
        public int _height;
        public int _width;
        string _szExamFile;

        /// <summary>
        /// Guards the task methods: a Begin/Load call is refused with NOTTASK while the other task
        /// is active, and the matching End method sets it back to NoTask.
        /// </summary>
        CurTask curTask;
        CRystalViewNetCOM _parent;

        #region ORIGINAL IMAGE VARIABLE
        string _examtype;
        string _filename;
        ExamType _selectedExam;
        /// <summary>
        /// Whole raw file as read from disk; the file length has already been checked to equal 2
        /// bytes per pixel.
        /// </summary>
        byte[] _inImg;

        RasterCodecs _codecs;
        WindowLevelCommand _wndLevelCmd = new WindowLevelCommand();
        /// <summary>
        /// Built by SetupLookUpTable and passed to WindowLevel; when SetupLookUpTable returns early
        /// it keeps its previous contents, which is null on the first load.
        /// </summary>
        RasterColor[] _lookupTable;
        int _nWindow;
        int _nCenter;

        frmOrgImage viewOrgImgDlg;
        #endregion

        #region EXTRACT VARIABLE
        /// <summary>
        /// Holds extraction state between calls: input bytes and DPI from BeginExtractImages, and
        /// output attributes and pixels from ExtractImage, which GetExtractedData returns and
        /// EndExtractImages clears.
        /// </summary>
        ExtractImageData EIData = new ExtractImageData();
        #endregion

        private delegate void UpdateTimerElapsedEvent();

        public int LoadHeight { get; set; }

        /// <summary>
        /// Which task currently owns the shared fields; NoTask means either task may start.
        /// </summary>
        private enum CurTask
        {
            NoTask,
            ViewOrgImage,
            ExtractImage,
        };

        /// <summary>
        /// Starts with no task active and no original image loaded, so ShowOrgImage has no dialog
        /// until LoadOrgImage succeeds.
        /// </summary>
        public Main(CRystalViewNetCOM parent)
        {
            _parent = parent;
            _parent.IsOrgImageLoaded = false;
            curTask = CurTask.NoTask;

            try
            {
                // Only unlocks the two support types that are still locked; any exception from
                // here or from LoadSetting is shown to the user and construction still completes.
                if (RasterSupport.IsLocked((RasterSupportType)4))
                {
                    RasterSupport.Unlock((RasterSupportType)4, "YOUR_UNLOCK_KEY");
                }

                if (RasterSupport.IsLocked((RasterSupportType)6))
                {
                    RasterSupport.Unlock((RasterSupportType)6, "YOUR_UNLOCK_KEY_2");
                }

                // Settings come from the parent's ExamFolder, so that folder must be set before
                // this object is constructed.
                dllSetting.LoadSetting(_parent.ExamFolder);
            }
            catch (Exception ex)
            {
                Messager.Show(null, ex, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Unlocks a fixed list of raster support types one after another. When check is true it
        /// then enumerates every RasterSupportType value and shows a message for each one still
        /// locked.
        /// </summary>
        public static void Unlock(bool check)
        {
            RasterSupport.Unlock((RasterSupportType)26, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)32, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)33, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)7, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)29, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)20, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)21, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)10, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)11, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)27, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)28, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)17, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)14, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)15, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)0, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)16, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)24, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)13, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)31, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)22, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)4, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)6, "YOUR_UNLOCK_KEY_2");
            RasterSupport.Unlock((RasterSupportType)3, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)23, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)19, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)51, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)35, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)34, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)18, "YOUR_UNLOCK_KEY");
            RasterSupport.Unlock((RasterSupportType)5, "YOUR_UNLOCK_KEY");

            if (check)
            {
                var types = Enum.GetValues(typeof(RasterSupportType));
                foreach (RasterSupportType type in types)
                {
                    // These two types are skipped in the locked-state report, so they never
                    // produce a message.
                    if (type == (RasterSupportType)5 || type == (RasterSupportType)6) continue;
                    if (RasterSupport.IsLocked(type))
                    {
                        Messager.ShowInformation(null, string.Format("Locked: {0}", type));
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a progress state and message to the parent and returns the parent's answer.
        /// </summary>
        public bool Status(ComStatus eState, string strMsg)
        {
            return _parent.Status(eState, strMsg);
        }

        /// <summary>
        /// On a nonzero interface result it shows an error dialog and returns ALCERROR; szVer1
        /// receives whatever the interface wrote through its out parameter.
        /// </summary>
        public int GetAlacrityVersion(ref string szVer1)
        {
            int nRetVal = AlcIntf.GetVersion(out szVer1);
            if (nRetVal != 0)
            {
                Messager.ShowALCError(null, nRetVal);
                return (int)ALCDLLRETURN.ALCERROR;
            }
            return (int)ALCDLLRETURN.NOERROR;
        }

        /// <summary>
        /// Unlike GetAlacrityVersion, a failure here shows no dialog and only returns SEGSIMGERROR.
        /// </summary>
        public int GetSegmentImageVersion(ref string szVer1)
        {
            int nRetVal = SegImgIntf.GetVersion(out szVer1);
            if (nRetVal != 0)
            {
                return (int)ALCDLLRETURN.SEGSIMGERROR ;
            }
            return (int)ALCDLLRETURN.NOERROR;
        }
        /// <summary>
        /// Returns EXAMINVALID when the exam file is missing and EXAMPROTOCOLFAILED when OpenFile
        /// reports false; on success _exam.lExam holds the protocols that the later lookups search.
        /// </summary>
        public int LoadExam(string szExamFolder)
        {
            _szExamFile = Path.Combine(szExamFolder, EXAMTYPE_FILE);
            if (File.Exists(_szExamFile) == false)
                return (int)ALCDLLRETURN.EXAMINVALID;

            bool ret = _exam.OpenFile(_szExamFile);
            if (ret == false)
                return (int)ALCDLLRETURN.EXAMPROTOCOLFAILED;

            return (int)ALCDLLRETURN.NOERROR;
        }

        #region ORIGINAL IMAGE
        /// <summary>
        /// Checks the task and the file, finds the exam protocol, processes the pixels with
        /// Alacrity, then decodes the result with the raster codecs into the view dialog. Every
        /// early return gives its own ALCDLLRETURN code, and IsOrgImageLoaded becomes true only at
        /// the very end.
        /// </summary>
        public int LoadOrgImage(string file, string examtype, int width, int height)
        {
            // Allowed when no task is active or another original-image load is already in
            // progress, so repeated loads without EndLoadOrgImage are accepted.
            if (curTask != CurTask.NoTask && curTask != CurTask.ViewOrgImage)
            {
                return (int)ALCDLLRETURN.NOTTASK;
            }
            // The task is claimed before the file checks, so a failed load still needs
            // EndLoadOrgImage before an extraction can begin.
            curTask = CurTask.ViewOrgImage;
            _height = height;
            _width = width;
            _examtype = examtype;
            _filename = file;

            if (!File.Exists(_filename))
            {
                return (int)ALCDLLRETURN.FILENOTEXIST;
            }

            FileInfo fi = new FileInfo(_filename);
            // Expected size is 2 bytes per 16-bit pixel; for example 2000 x 2500 pixels needs
            // exactly 10,000,000 bytes, and any other length, larger or smaller, gives
            // FILETOSMALL.
            long fileSize = 2 * _height * _width;

            if (fi.Length != fileSize)
            {
                return (int)ALCDLLRETURN.FILETOSMALL;
            }

            _selectedExam = null;
            // Case-insensitive match on the protocol name, and the first match wins; with no match
            // the method returns EXAMPROTOCOLMISSING.
            foreach (var e in _exam.lExam)
            {
                if (e.ExamProtocol.Equals(_examtype, StringComparison.InvariantCultureIgnoreCase))
                {
                    _selectedExam = e;
                    break;
                }
            }

            if (_selectedExam == null)
                return (int)ALCDLLRETURN.EXAMPROTOCOLMISSING;

            _parent.Status(ComStatus.LOADING, Properties.CVNResource.LoadImgStarted);
            _inImg = File.ReadAllBytes(_filename);

            _parent.Status(ComStatus.PROCESSING, Properties.CVNResource.LoadImgProcess);
            // Returns null when Init or GetImage fails, which is reported as ALCED2NBERR.
            byte[] outImage = AlacrityProcessing(_inImg, _width, _height, _selectedExam, false);
            if (outImage == null)
                return (int)ALCDLLRETURN.ALCED2NBERR;

            MemoryStream MSOutImage = new MemoryStream(outImage);
            RasterImage img = null;
            try
            {
                // Startup here and Shutdown in both the success and failure paths keep each call
                // balanced.
                RasterCodecs.Startup();
                _codecs = new RasterCodecs();
                // The output bytes are headerless, so the format is forced to Raw; the dimensions
                // come from the LoadInformation handler attached next.
                _codecs.PreloadCodecs(1, 1, "Raw");
                _codecs.Options.Load.Format = RasterImageFormat.Raw;

                // Must be attached before Load; without it the Raw loader would not know the
                // width, height or pixel layout.
                _codecs.LoadInformation += new EventHandler<CodecsLoadInformationEventArgs>(_codecs_LoadInformation);

                // Loads the first and only page at 16 bits per pixel.
                img = _codecs.Load(MSOutImage, 16, CodecsLoadByteOrder.BgrOrGray, 1, 1);
                SetupLookUpTable(img);

                // Maps the pixel bits from the minimum bit through the maximum bit through the
                // lookup table; paint-and-processing mode makes the mapping apply to the data as
                // well as to the display.
                img.WindowLevel(_minMaxBits.MinimumBit, _minMaxBits.MaximumBit, _lookupTable, RasterWindowLevelMode.PaintAndProcessing);

                // display image 
                if (viewOrgImgDlg == null)
                {
                    // One dialog is created and then reused by later loads.
                    viewOrgImgDlg = new frmOrgImage(this);
                }
                viewOrgImgDlg.LoadImage(img);
            }
            catch (Exception e)
            {
                Messager.ShowError(null, e.Message);
                // This is cleanup on failure. It mirrors the normal cleanup below; the image is
                // disposed when it was loaded.
                if (img != null)
                    img.Dispose();
                _codecs.LoadInformation -= new EventHandler<CodecsLoadInformationEventArgs>(_codecs_LoadInformation);
                _codecs.Dispose();
                RasterCodecs.Shutdown();
                return (int)ALCDLLRETURN.ALCED2NBERR;
            }
            _parent.Status(ComStatus.DONE, Properties.CVNResource.LoadImgDone);

            // The dialog has already been given the image, so only this method's own reference,
            // the handler and the codecs are released here.
            img.Dispose();
            _codecs.LoadInformation -= new EventHandler<CodecsLoadInformationEventArgs>(_codecs_LoadInformation);
            _codecs.Dispose();
            RasterCodecs.Shutdown();
            _parent.IsOrgImageLoaded = true;
            return (int)ALCDLLRETURN.NOERROR;
        }

        /// <summary>
        /// Needs viewOrgImgDlg, which exists only after LoadOrgImage has reached the display step.
        /// If a process named CRystalView is running, the first one's main window becomes the
        /// dialog's owner, so the dialog is modal over that window.
        /// </summary>
        public int ShowOrgImage()
        {
            Process[] parentclientPro = Process.GetProcessesByName("CRystalView");
            if (parentclientPro.Length > 0)
            {
                IntPtr hWnd = parentclientPro[0].MainWindowHandle;
                viewOrgImgDlg.ShowDialog(new WindowWrapper(hWnd));
            }
            else
            {
                viewOrgImgDlg.ShowDialog();
            }
            return 0;
        }

        /// <summary>
        /// Clears the image fields only when an original-image load was active, but always sets the
        /// task to NoTask, so it also ends an active extraction without clearing its data.
        /// </summary>
        public int EndLoadOrgImage()
        {
            if (curTask == CurTask.ViewOrgImage)
            {
                _height = _width = 0;
                _examtype = _filename = "";
                _parent.IsOrgImageLoaded = false;
            }

            curTask = CurTask.NoTask;
            return 0;
        }

        /// <summary>
        /// Supplies the layout of the raw stream: the stored width and height, 16-bit gray with no
        /// offset, no 4-byte row padding, top-left origin, and black as zero.
        /// </summary>
        private void _codecs_LoadInformation(object sender, CodecsLoadInformationEventArgs e)
        {
            e.Width = _width;
            e.Height = _height;
            e.Format = RasterImageFormat.Raw;
            e.BitsPerPixel = 16;
            e.XResolution = 300;
            e.YResolution = 300;
            e.Offset = 0;
            e.WhiteOnBlack = true;
            e.Pad4 = false;
            e.Order = RasterByteOrder.Gray;
            e.LeastSignificantBitFirst = false;
            e.ViewPerspective = RasterViewPerspective.TopLeft;
            e.PhotoInterpolation = CodecsPhotoInterpolation.BlackIsZero;
        }

        /// <summary>
        /// Measures the image's bit range and value range, then builds a table that maps low values
        /// to white and high values to black. Any exception is shown to the user instead of
        /// propagating, so LoadOrgImage then goes on with whatever table was there before.
        /// </summary>
        private void SetupLookUpTable(RasterImage img)
        {
            try
            {
                _minMaxBits.Run(img);
                _minMaxValues.Run(img);

                // A single-bit range or a flat image would give a zero-width range and, for the
                // values, a division by zero, so the table is left unchanged.
                if (_minMaxBits.MaximumBit == _minMaxBits.MinimumBit)
                    return;
                if (_minMaxValues.MaximumValue == _minMaxValues.MinimumValue)
                    return;

                // One entry for each code in the bit range; for example bits 0 to 11 give 1 << 12
                // = 4096 entries.
                int len = 1 << (_minMaxBits.MaximumBit - _minMaxBits.MinimumBit + 1);

                _lookupTable = new RasterColor[len];

                int min = _minMaxValues.MinimumValue;
                int max = _minMaxValues.MaximumValue;

                for (int i = 0; i < len; i++)
                {
                    if (i >= min)
                    {
                        // Linear inverted ramp clamped at 0: with min 100 and max 4000, i = 100
                        // gives 255, i = 2050 gives 255 - 1950*255/3900 = 128, and i of 4000 or
                        // more gives 0.
                        _lookupTable[i].R = Convert.ToByte(255 - Math.Min(255, (i - min) * 255 / (max - min)));
                    }
                    else
                    {
                        // Values below the image minimum are shown as full white.
                        _lookupTable[i].R = 255;
                    }
                    _lookupTable[i].G = _lookupTable[i].R;
                    _lookupTable[i].B = _lookupTable[i].R;
                    _lookupTable[i].Reserved = 0;
                }
                // With min 100 and max 4000 this gives a window of 3900 and a center of 2050.
                _nWindow = _minMaxValues.MaximumValue - _minMaxValues.MinimumValue;
                _nCenter = _minMaxValues.MinimumValue + _nWindow / 2;
            }
            catch (Exception ex)
            {
                Messager.ShowError(null, ex);
            }
        }
        #endregion

        #region ALACRITY
        /// <summary>
        /// Copies the exam's tone settings onto the interface. NSR is always set to 0, and the LUT
        /// mode is the exam's LUT index cast to the interface enum.
        /// </summary>
        private void SetAcALCExam(ExamType exam)
        {
            AlcIntf.Contrast = exam.Contrast;
            AlcIntf.Edge = exam.Edge;
            AlcIntf.Latitude = exam.Latitude;
            AlcIntf.LEX = exam.LowerExtension;
            AlcIntf.UEX = exam.UpperExtension;
            AlcIntf.NSR = 0.0F;
            AlcIntf.LUT = (AlacrityInterface.LUTMode)exam.GetLutIndex();
        }

        /// <summary>
        /// Sets the input as little-endian, black-is-zero 16-bit data, initializes with the pixels,
        /// applies the exam settings, and then fetches the processed image. Any nonzero result from
        /// Init or GetImage returns null. bShutter leads to the same Init call either way.
        /// </summary>
        private byte[] AlacrityProcessing(byte[] inImg, int width, int height, ExamType exam, bool bShutter)
        {
            byte[] outImg = null;
            Object outImage = null;

            AlcIntf.ByteOrder = AlacrityInterface.Order.Intel;
            AlcIntf.PhotometricInterp = AlacrityInterface.PMI.BlackIs0;
            AlcIntf.ImageProcessMode = AlacrityInterface.ImgProcessMode.ModePValue;

            int ret;

            if (bShutter)
            {
                ret = AlcIntf.Init(width, height, 16, inImg);
            }
            else
            {
                ret = AlcIntf.Init(width, height, 16, inImg);
            }
            if (ret != (int)ALCDLLRETURN.NOERROR)
                return outImg;

            // Exam settings are applied after Init and before GetImage.
            SetAcALCExam(exam);

            ret = AlcIntf.GetImage(out outImage);
            if (ret != (int)ALCDLLRETURN.NOERROR)
                return outImg;

            // The interface returns an object, which must hold a byte array; any other type makes
            // this cast throw.
            outImg = (byte[])outImage;
            return outImg;
        }
        #endregion

        #region EXTRACT
        // Get the structure to an object from a byte array
        public static object ByteArrayToObject(ref byte[] byArray, Type overlayType)
        {
            // Pins the array so its address stays fixed while the structure is read from its
            // start; the finally block frees the pin even if the read throws.
            object obj = null;
            GCHandle gh = GCHandle.Alloc(byArray, GCHandleType.Pinned);
            try
            {
                IntPtr pointer = gh.AddrOfPinnedObject();
                obj = Marshal.PtrToStructure(pointer, overlayType);
            }
            finally
            {
                gh.Free();
            }
            return obj;
        }

        // Copy the array to structure in byte 
        private static void ByteArrayToStructure(byte[] bytearray, ref object obj)
        {
            // Copies Marshal.SizeOf(obj) bytes from the start of the array into unmanaged memory,
            // then reads a new instance of obj's runtime type from it and replaces obj with that
            // instance.
            int len = Marshal.SizeOf(obj);

            IntPtr i = Marshal.AllocHGlobal(len);

            Marshal.Copy(bytearray, 0, i, len);

            obj = Marshal.PtrToStructure(i, obj.GetType());

            Marshal.FreeHGlobal(i);
        }

        /// <summary>
        /// Returns the marshaled layout of obj as a new array whose length is Marshal.SizeOf(obj);
        /// ExtractImage uses it to serialize ImgAttb.
        /// </summary>
        static private byte[] StructureToByteArray(object obj)
        {
            int len = Marshal.SizeOf(obj);

            byte[] arrRet = new byte[len];

            IntPtr pObj = Marshal.AllocHGlobal(len);

            Marshal.StructureToPtr(obj, pObj, true);

            Marshal.Copy(pObj, arrRet, 0, len);

            Marshal.FreeHGlobal(pObj);

            return arrRet;
        }

        /// <summary>
        /// ASCII encoding replaces each character outside 0-127 with '?', so the output has one
        /// byte per input character.
        /// </summary>
        public static byte[] String2AnsiBytes(string inpStr)
        {
            System.Text.ASCIIEncoding ASCII = new System.Text.ASCIIEncoding(); //ASCII encoding type
            Byte[] ASCIIByteArray = ASCII.GetBytes(inpStr);

            return ASCIIByteArray;
        }

        /// <summary>
        /// Opens an extraction task: it stores the layout mode, reads the attribute structure from
        /// pAttb, finds the DPI from the exact file size, finds the exam protocol named in the
        /// attributes, and then reads the whole file into EIData. ExtT220 is stored even when the
        /// task check then refuses the call.
        /// </summary>
        public int BeginExtractImages(bool bExtT220, string szFileName, object pAttb)
        {
            ExtT220 = bExtT220;
            if (curTask != CurTask.NoTask && curTask != CurTask.ExtractImage)
            {
                return (int)ALCDLLRETURN.NOTTASK;
            }

            curTask = CurTask.ExtractImage;

            // Resets the static flag at the start of each extraction task.
            bTestValidImage = true;

            // The file name is relative to the parent's DataFolder.
            string szFile = Path.Combine(_parent.DataFolder, szFileName);
            if (!File.Exists(szFile))
            {
                return (int)ALCDLLRETURN.FILENOTEXIST;
            }

            // Pins pAttb and reads an ImgAttb layout from its address; the pin is released at once
            // because the structure has already been copied out.
            GCHandle gh = GCHandle.Alloc(pAttb, GCHandleType.Pinned);
            EIData.imgAttb = (ImgAttb)Marshal.PtrToStructure(gh.AddrOfPinnedObject(), typeof(ImgAttb));
            gh.Free();

            FileInfo fi = new FileInfo(szFile);
            // The T220 layout accepts only one size, 600 DPI; any other length gives FILETOSMALL.
            if (ExtT220)
            {
                int sz600 = ExtImgAttb.HEIGHT_14x17_24ppmm * ExtImgAttb.WIDTH_14x17_24ppmm * 2;
                if (fi.Length == sz600)
                {
                    EIData.nDPI = 600;
                }
                else
                {
                    return (int)ALCDLLRETURN.FILETOSMALL;
                }
            }
            else
            {
                // Each size is 2 bytes per pixel over that resolution's full frame; the length
                // must equal one of the three exactly, and it is checked at 150, then 300, then
                // 600.
                int sz600 = ExtImgAttb.HEIGHT_24ppmm * ExtImgAttb.WIDTH_24ppmm * 2;
                int sz300 = ExtImgAttb.HEIGHT_12ppmm * ExtImgAttb.WIDTH_12ppmm * 2;
                int sz150 = ExtImgAttb.HEIGHT_6ppmm * ExtImgAttb.WIDTH_6ppmm * 2;
                if (fi.Length == sz150)
                {
                    EIData.nDPI = 150;
                }
                else if (fi.Length == sz300)
                {
                    EIData.nDPI = 300;
                }
                else if (fi.Length == sz600)
                {
                    EIData.nDPI = 600;
                }
                else
                {
                    return (int)ALCDLLRETURN.FILETOSMALL;
                }
            }

            // The protocol name comes from the caller's attribute structure, not from a parameter,
            // and it is matched the same way as in LoadOrgImage.
            _examtype = EIData.imgAttb.szProtocol;

            _selectedExam = null;
            foreach (var e in _exam.lExam)
            {
                if (e.ExamProtocol.Equals(_examtype, StringComparison.InvariantCultureIgnoreCase))
                {
                    _selectedExam = e;
                    break;
                }
            }

            if (_selectedExam == null)
                return (int)ALCDLLRETURN.EXAMPROTOCOLMISSING;

            _parent.Status(ComStatus.LOADING, Properties.CVNResource.LoadImgStarted);

            // A read failure is written to the parent's log and returns INFILEOPEN; the task stays
            // active until EndExtractImages.
            try
            {
                EIData.inFile = File.ReadAllBytes(szFile);
            }
            catch (Exception ex)
            {
                CRystalViewNetCOM.lf.WriteLineDT(ex.Message);
                return (int)ALCDLLRETURN.INFILEOPEN;
            }

            return (int)ALCDLLRETURN.NOERROR;
        }

        /// <summary>
        /// Cuts out one device area, numbered by imgNum, from the file held in EIData.inFile. It
        /// validates the area, saves it to a temporary file, segments it for an exposure value,
        /// processes it, and publishes the attributes and pixels for GetExtractedData. Image
        /// problems return NOERROR and are reported through retStatus; only a failed Alacrity step
        /// returns an error code.
        /// </summary>
        public int ExtractImage(int imgNum, ref int retStatus)
        {
            if (curTask != CurTask.ExtractImage)
            {
                return (int)ALCDLLRETURN.NOTTASK;
            }

            // The progress text shows imgNum + 1, so image 0 appears as 1.
            _parent.Status(ComStatus.EXTRACTING, Properties.CVNResource.ExtractingImg + (imgNum + 1).ToString());

            //the image is in row major order (not WORDS)
            if (ExtT220)
            {
                int height = 0, width = 0;
                ExtImgAttb iea = null;
                // Only 600 DPI is handled in this layout, matching the only size
                // BeginExtractImages accepts for it.
                if (EIData.nDPI == 600)
                {
                    height = ExtImgAttb.HEIGHT_14x17_24ppmm;
                    width = ExtImgAttb.WIDTH_14x17_24ppmm;
                    string ParamFile = Path.Combine(_parent.ExamFolder, "IxsavanWraps.xml");
                    // The wrap file is read again on every call; if it cannot be created the
                    // method returns FILENOTEXIST.
                    var awrap = new Program.Wrap(ParamFile, 600);
                    if (awrap.Created)
                    {
                        // The second coordinate is taken from the area's Right edge and is passed
                        // on as it is.
                        int t = awrap.GetArea(imgNum).Top;
                        int l = awrap.GetArea(imgNum).Right;
                        int h = awrap.GetArea(imgNum).Height;
                        int w = awrap.GetArea(imgNum).Width;
                        // Several wrap indices share one device type and differ only in their
                        // area; an index that matches no wrap gives UNEXPECTED.
                        switch (imgNum)
                        {
                            case (int)WRAPS.TRAPEZOID_NORMAL:
                                iea = new ExtImgAttb(ExtImgAttb.IOTypeT220.P2_5x7, ExtImgAttb.RSLT.R600, t, l, h, w);
                                break;
                            case (int)WRAPS.PAIRED_2_5x7:
                                iea = new ExtImgAttb(ExtImgAttb.IOTypeT220.P4x8, ExtImgAttb.RSLT.R600, t, l, h, w);
                                break;
                            case (int)WRAPS.IO_4_UPPER:
                                iea = new ExtImgAttb(ExtImgAttb.IOTypeT220.IO4, ExtImgAttb.RSLT.R600, t, l, h, w);
                                break;
                            case (int)WRAPS.IO_4_LOWER:
                                iea = new ExtImgAttb(ExtImgAttb.IOTypeT220.IO4, ExtImgAttb.RSLT.R600, t, l, h, w);
                                break;
                            case (int)WRAPS.PAIRED_6x10:
                                iea = new ExtImgAttb(ExtImgAttb.IOTypeT220.P3x6, ExtImgAttb.RSLT.R600, t, l, h, w);
                                break;
                            case (int)WRAPS.IO_2_UPPER_RIGHT:
                                iea = new ExtImgAttb(ExtImgAttb.IOTypeT220.IO2, ExtImgAttb.RSLT.R600, t, l, h, w);
                                break;
                            case (int)WRAPS.IO_2_UPPER_LEFT:
                                iea = new ExtImgAttb(ExtImgAttb.IOTypeT220.IO2, ExtImgAttb.RSLT.R600, t, l, h, w);
                                break;
                            case (int)WRAPS.IO_2_LOWER_RIGHT:
                                iea = new ExtImgAttb(ExtImgAttb.IOTypeT220.IO2, ExtImgAttb.RSLT.R600, t, l, h, w);
                                break;
                            case (int)WRAPS.IO_2_LOWER_LEFT:
                                iea = new ExtImgAttb(ExtImgAttb.IOTypeT220.IO2, ExtImgAttb.RSLT.R600, t, l, h, w);
                                break;
                            case (int)WRAPS.IO_1_UPPER:
                                iea = new ExtImgAttb(ExtImgAttb.IOTypeT220.IO1, ExtImgAttb.RSLT.R600, t, l, h, w);
                                break;
                            case (int)WRAPS.IO_1_LOWER:
                                iea = new ExtImgAttb(ExtImgAttb.IOTypeT220.IO1, ExtImgAttb.RSLT.R600, t, l, h, w);
                                break;
                            default:
                                iea = null;
                                return (int)ALCDLLRETURN.UNEXPECTED;
                        }
                    }
                    else
                    {
                        return (int)ALCDLLRETURN.FILENOTEXIST;
                    }
                }

                //before we do any processing on the image we have to get the image in image row major order 
                //without any wrap indexing, this is required by the segment image DLL
                string szFile = Path.Combine(_parent.DataFolder, ExtractImageData.TEMP_IMAGE_FILENAME);
                // Reset before each area's extraction and validation.
                bTestValidImage = true;
                // A failed extraction returns NOERROR with retStatus = IMAGE + NOPROCESSING, so
                // the caller must check retStatus and not only the return value.
                if (iea.ExtractFinalImage(EIData.inFile, width, height, imgNum) == false)
                {
                    retStatus = (int)ALCDLLRETURN.IMAGE         // device extraction and validation error
                              + (int)ALCDLLRETURN.NOPROCESSING; // not processed
                    // test and valid image flag is on but one or more device images not valid
                    iea = null;
                    return (int)ALCDLLRETURN.NOERROR;
                }
                //save a copy of the image. not necessary IMAGE Centering required this. Overlap will need it too. 

                if (!iea.Valid)
                {
                    // An invalid image reports IMAGE alone and is not written or processed.
                    retStatus = (int)ALCDLLRETURN.IMAGE;
                    return (int)ALCDLLRETURN.NOERROR;
                }
                // Overwrites the same temporary file on every call, so only the latest area is
                // kept on disk.
                File.WriteAllBytes(szFile, iea.ImgBuf);

                //segment the image and get the kv
                int kvexp = 0;
                // On success kvexp holds the exposure value, which is stored as its decimal text;
                // on failure the text "0000" is stored.
                bool bSegOK = SegImgIntf.SegmentImageProcess(iea.ImgBuf, iea.Width, iea.Height, iea.GetDPI(), true, ref kvexp);
                if (bSegOK == false)
                {
                    EIData.imgAttb.szRelativeXRayExpo = "0000";
                }
                else
                {
                    EIData.imgAttb.szRelativeXRayExpo = kvexp.ToString();
                }

                // When BypassAlacrity is 1, each 16-bit pixel is scaled to 12 bits in place
                // instead of being processed by Alacrity.
                if (dllSetting.BypassAlacrity == 1)
                {
                    // temporary convert image data to emulate Alacrity processing output
                    for (int jj = 0, imgSz = iea.Height * iea.Width; jj < imgSz; jj++)
                    {
                        UInt16 tmp16 = BitConverter.ToUInt16(iea.ImgBuf, jj * 2);
                        // Multiplying by 4096/65536 is the same as dividing by 16, truncated; for
                        // example 40000 becomes 2500 and 65535 becomes 4095.
                        float ftmp16 = tmp16 * 4096.0f / 65536.0f;
                        tmp16 = (UInt16)ftmp16;

                        Array.Copy(BitConverter.GetBytes(tmp16), 0, iea.ImgBuf, jj * 2, 2);
                    }
                    // The output shares the extraction buffer itself; no copy is made.
                    EIData.outImage = iea.ImgBuf;
                }
                else
                {
                    // Uses the exam protocol chosen in BeginExtractImages.
                    EIData.outImage = AlacrityProcessing(iea.ImgBuf, iea.Width, iea.Height, _selectedExam, false);
                }

                // Only the Alacrity path can give null here; retStatus and the return value both
                // carry ALCED2NBERR.
                if (EIData.outImage == null)
                {
                    retStatus = (int)ALCDLLRETURN.ALCED2NBERR;
                    iea.ImgBuf = null;
                    return (int)ALCDLLRETURN.ALCED2NBERR;
                }

                // The extracted area's size, not the full frame's, goes into the attributes; the
                // casts keep only the low 16 bits.
                EIData.imgAttb.nImgRows = (UInt16)iea.Height;
                EIData.imgAttb.nImgCols = (UInt16)iea.Width;
                EIData.imgAttb.szCassetteSize = iea.CassetteSize();
                if (iea.b600to300DPI)
                {
                    // we have to change the setting of the pixel spacing as well as the image size
			
                    float tmp = (25.4f / 300.0f);    // 300 = Exam.C_NDPI/2
                    // 25.4 mm per inch divided by 300 gives about 0.0847 mm per pixel, written
                    // twice with a backslash between, using the current culture's number format.
                    string str = tmp.ToString() + "\\" + tmp.ToString();
                    EIData.imgAttb.szPixelSpacing = str;
                }

                // Serialized after all fields are updated, so the caller receives this image's
                // size, exposure and spacing.
                EIData.outAttb = StructureToByteArray(EIData.imgAttb);
                // Tells the parent the byte lengths of both buffers; the caller then fetches them
                // with GetExtractedData.
                _parent.NewImage(EIData.outAttb.Length, EIData.outImage.Length);

                // Only the local references are dropped; EIData.outImage still holds the output,
                // and in bypass mode that is the same buffer.
                iea.ImgBuf = null;
                iea = null;

                retStatus = (int)ALCDLLRETURN.NOERROR;
                return (int)ALCDLLRETURN.NOERROR;
            }
            else
            {
                // Fixed-frame layout: each DPI has eight areas, 0 to 7, given as constant numbers,
                // and any other imgNum returns NODEVICE. The remaining steps are the same as in
                // the T220 branch.
                int height = 0, width = 0;
                ExtImgAttb iea = null;
                if (EIData.nDPI == 150)
                {
                    height = ExtImgAttb.HEIGHT_6ppmm;
                    width = ExtImgAttb.WIDTH_6ppmm;
                    switch (imgNum)
                    {
                        // From 150 to 300 to 600 DPI the same area's numbers are roughly doubled,
                        // for example 1813/62/236/172, then 3636/115/472/348, then
                        // 7284/230/944/696.
                        case 0:
                            //Lower Jaw - IO2 - Left
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO2, ExtImgAttb.RSLT.R150, 1813, 62, 236, 172);
                            break;
                        case 1:
                            //Lower Jaw - IO2 - Right
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO2, ExtImgAttb.RSLT.R150, 2189, 62, 236, 172);
                            break;
                        case 2:
                            //Upper Jaw - IO2 - Left
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO2, ExtImgAttb.RSLT.R150, 1813, 314, 236, 172);
                            break;
                        case 3:
                            //Upper Jaw - IO2 - Right
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO2, ExtImgAttb.RSLT.R150, 2189, 314, 236, 172);
                            break;
                        case 4:
                            //Upper Jaw - IO1
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO0, ExtImgAttb.RSLT.R150, 1832, 570, 200, 122);
                            break;
                        case 5:
                            //Lower Jaw - IO1
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO0, ExtImgAttb.RSLT.R150, 2205, 570, 200, 122);
                            break;
                        case 6:
                            //IO4 - Combined
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO4, ExtImgAttb.RSLT.R150, 1904, 780, 440, 326);
                            break;
                        case 7:
                            //Sensor Panel Passive Bitewings
                            iea = new ExtImgAttb(ExtImgAttb.IOType.Panel, ExtImgAttb.RSLT.R150, 2, 20, 1380, 1154);
                            break;
                        default:
                            return (int)ALCDLLRETURN.NODEVICE;     // No device extension
                    }
                }
                else if (EIData.nDPI == 300)
                {
                    height = ExtImgAttb.HEIGHT_12ppmm;
                    width = ExtImgAttb.WIDTH_12ppmm;
                    switch (imgNum)
                    {
                        case 0:
                            //Lower Jaw - IO2 - Left
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO2, ExtImgAttb.RSLT.R300, 3636, 115, 472, 348);
                            break;
                        case 1:
                            //Lower Jaw - IO2 - Right
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO2, ExtImgAttb.RSLT.R300, 4382, 115, 472, 348);
                            break;
                        case 2:
                            //Upper Jaw - IO2 - Left
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO2, ExtImgAttb.RSLT.R300, 3636, 621, 472, 348);
                            break;
                        case 3:
                            //Upper Jaw - IO2 - Right
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO2, ExtImgAttb.RSLT.R300, 4382, 621, 472, 348);
                            break;
                        case 4:
                            //Upper Jaw - IO1
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO0, ExtImgAttb.RSLT.R300, 3678, 1136, 400, 244);
                            break;
                        case 5:
                            //Lower Jaw - IO1
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO0, ExtImgAttb.RSLT.R300, 4420, 1136, 400, 244);
                            break;
                        case 6:
                            //IO4 - Combined
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO4, ExtImgAttb.RSLT.R300, 3816, 1544, 880, 652);
                            break;
                        case 7:
                            //Sensor Panel Single Passive Bitewing
                            iea = new ExtImgAttb(ExtImgAttb.IOType.Panel, ExtImgAttb.RSLT.R300, 4, 40, 2760, 2308);
                            break;
                        default:
                            return (int)ALCDLLRETURN.NODEVICE;     // No device extension
                    }
                }
                else if (EIData.nDPI == 600)
                {
                    height = ExtImgAttb.HEIGHT_24ppmm;
                    width = ExtImgAttb.WIDTH_24ppmm;
                    switch (imgNum)
                    {
                        case 0:
                            //Lower Jaw - IO2 - Left
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO2, ExtImgAttb.RSLT.R600, 7284, 230, 944, 696);
                            break;
                        case 1:
                            //Lower Jaw - IO2 - Right
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO2, ExtImgAttb.RSLT.R600, 8774, 230, 944, 696);
                            break;
                        case 2:
                            //Upper Jaw - IO2 - Left
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO2, ExtImgAttb.RSLT.R600, 7284, 1244, 944, 696);
                            break;
                        case 3:
                            //Upper Jaw - IO2 - Right
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO2, ExtImgAttb.RSLT.R600, 8774, 1244, 944, 696);
                            break;
                        case 4:
                            //Upper Jaw - IO1
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO0, ExtImgAttb.RSLT.R600, 7366, 2272, 800, 490);
                            break;
                        case 5:
                            //Lower Jaw - IO1
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO0, ExtImgAttb.RSLT.R600, 8848, 2272, 800, 490);
                            break;
                        case 6:
                            //IO4 - Combined
                            iea = new ExtImgAttb(ExtImgAttb.IOType.IO4, ExtImgAttb.RSLT.R600, 7640, 3088, 1760, 1304);
                            break;
                        case 7:
                            //Sensor Panel Bitewings or Combination of Bitewings
                            iea = new ExtImgAttb(ExtImgAttb.IOType.Panel, ExtImgAttb.RSLT.R600, 8, 80, 5520, 4616);
                            break;
                        default:
                            return (int)ALCDLLRETURN.NODEVICE;     // No device extension
                    }
                }

                //before we do any processing on the image we have to get the image in image row major order (not WORDS)
                //without any wrap indexing, this is required by the segment image DLL
                string szFile = Path.Combine(_parent.DataFolder, ExtractImageData.TEMP_IMAGE_FILENAME);
                // From here on the steps match the T220 branch: extract, validate, save, segment,
                // process, then publish.
                bTestValidImage = true;
                if (iea.ExtractFinalImage(EIData.inFile, width, height, imgNum) == false)
                {
                    // As in the T220 branch, an extraction failure is carried in retStatus while
                    // the method returns NOERROR.
                    retStatus = (int)ALCDLLRETURN.IMAGE         // device extraction and validation error
                              + (int)ALCDLLRETURN.NOPROCESSING; // not processed
                    // test and valid image flag is on but one or more device images not valid
                    iea = null;
                    return (int)ALCDLLRETURN.NOERROR;
                }
                //save a copy of the image. not necessary IMAGE Centering required this. Overlap will need it too. 

                if (!iea.Valid)
                {
                    retStatus = (int)ALCDLLRETURN.IMAGE;
                    return (int)ALCDLLRETURN.NOERROR;
                }
                File.WriteAllBytes(szFile, iea.ImgBuf);

                //segment the image and get the kv
                int kvexp = 0;
                bool bSegOK = SegImgIntf.SegmentImageProcess(iea.ImgBuf, iea.Width, iea.Height, iea.GetDPI(), true, ref kvexp);
                if (bSegOK == false)
                {
                    EIData.imgAttb.szRelativeXRayExpo = "0000";
                }
                else
                {
                    EIData.imgAttb.szRelativeXRayExpo = kvexp.ToString();
                }

                // Same 16-to-12-bit scaling as the T220 branch when Alacrity is bypassed.
                if (dllSetting.BypassAlacrity == 1)
                {
                    // temporary convert image data to emulate Alacrity processing output
                    for (int jj = 0, imgSz = iea.Height * iea.Width; jj < imgSz; jj++)
                    {
                        UInt16 tmp16 = BitConverter.ToUInt16(iea.ImgBuf, jj * 2);
                        float ftmp16 = tmp16 * 4096.0f / 65536.0f;
                        tmp16 = (UInt16)ftmp16;

                        Array.Copy(BitConverter.GetBytes(tmp16), 0, iea.ImgBuf, jj * 2, 2);
                    }
                    EIData.outImage = iea.ImgBuf;
                }
                else
                {
                    EIData.outImage = AlacrityProcessing(iea.ImgBuf, iea.Width, iea.Height, _selectedExam, false);
                }

                // Null can only come from AlacrityProcessing, since the bypass path always assigns
                // the buffer.
                if (EIData.outImage == null)
                {
                    retStatus = (int)ALCDLLRETURN.ALCED2NBERR;
                    iea.ImgBuf = null;
                    return (int)ALCDLLRETURN.ALCED2NBERR;
                }

                EIData.imgAttb.nImgRows = (UInt16)iea.Height;
                EIData.imgAttb.nImgCols = (UInt16)iea.Width;
                EIData.imgAttb.szCassetteSize = iea.CassetteSize();
                if (iea.b600to300DPI)
                {
                    // we have to change the setting of the pixel spacing as well as the image size
			
                    float tmp = (25.4f / 300.0f);    // 300 = Exam.C_NDPI/2
                    // Same pixel-spacing text as the T220 branch, about 0.0847 mm each way.
                    string str = tmp.ToString() + "\\" + tmp.ToString();
                    EIData.imgAttb.szPixelSpacing = str;
                }
                EIData.outAttb = StructureToByteArray(EIData.imgAttb);
                // The parent is notified only after both output buffers are set.
                _parent.NewImage(EIData.outAttb.Length, EIData.outImage.Length);

                iea.ImgBuf = null;
                iea = null;

                retStatus = (int)ALCDLLRETURN.NOERROR;
                return (int)ALCDLLRETURN.NOERROR;
            }
        }

        /// <summary>
        /// Returns whatever the most recent successful ExtractImage published, without checking the
        /// task; after EndExtractImages both values are null.
        /// </summary>
        public int GetExtractedData(ref object imgAttb, ref object data)
        {
            imgAttb = EIData.outAttb;
            data = EIData.outImage;
            return (int)ALCDLLRETURN.NOERROR;
        }

        /// <summary>
        /// Releases the input and output buffers and reports completion only when an extraction was
        /// active, but always sets the task to NoTask.
        /// </summary>
        public int EndExtractImages()
        {
            if (curTask == CurTask.ExtractImage)
            {
                EIData.outAttb = null;
                EIData.outImage = null;
                EIData.inFile = null;
                // Forces a collection so the large file and image buffers are freed before the
                // next task.
                GC.Collect();
                _parent.Status(ComStatus.DONE, Properties.CVNResource.ExtractingDone);
            }
            curTask = CurTask.NoTask;
            return (int)ALCDLLRETURN.NOERROR;
        }
        #endregion
    }
}
