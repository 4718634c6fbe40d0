/*
 * Turns results into message boxes: COM results and Alacrity engine codes are mapped to localised
 * resource texts, and every box goes through the private Show, which first sets MsgShown.
 * DisplayError shows a box only while MsgShown is false, but it always returns the code as an int,
 * so a COM method can return its result through it whether or not a box appears. ShowALCError and
 * the public Show methods ignore MsgShown and always show a box. Each box is modal, so the caller
 * waits until the user presses OK.
 */
using System;
using System.Windows.Forms;
using CRystalViewNetCOM;
using CRystalViewNetCOM.Properties;

namespace Controller
{
    // The library's message boxes. MsgShown tells the COM calls that a message was already shown
    // during the current call, so an error is not shown twice.
    static class Messager
    {
        public static bool MsgShown;

        // Shows the message of a COM result, once a call, and returns the result.
        public static int DisplayError(ComReturn code)
        {
            if (!MsgShown)
            {
                // A null owner leaves the box without an owner window.
                ShowError(null, CVNMessage(code));
            }
            return (int)code;
        }

        private static string CVNMessage(ComReturn code)
        {
            switch (code)
            {
                // SUCCESS has a text too, so DisplayError(ComReturn.SUCCESS) shows a box just as a
                // failure does.
                case ComReturn.SUCCESS: return CVNResource.Success;
                case ComReturn.FAIL: return CVNResource.Fail;
                case ComReturn.EXAM_FILE_NOT_FOUND: return CVNResource.ExamFileNotFound;
                case ComReturn.BAD_EXAM_FILE: return CVNResource.BadExamFile;
                case ComReturn.INTERFACE_DISABLE: return CVNResource.InterfaceDisable;
                case ComReturn.LANGUAGE_NOT_SUPPORTED: return CVNResource.LanguageNotSupported;
                case ComReturn.INVALID_LANGUAGE: return CVNResource.InvalidLanguage;
                case ComReturn.ALACRITY_ERROR: return CVNResource.AlacrityError;
                case ComReturn.DATA_FILE_NOT_FOUND: return CVNResource.DataFileNotFound;
                case ComReturn.INVALID_DATA_FILE: return CVNResource.InvalidDataFile;
                case ComReturn.INVALID_EXAM_TYPE: return CVNResource.InvalidExamType;
                case ComReturn.MEM_ALLOC_ERROR: return CVNResource.MemAllocError;
                case ComReturn.NETCOM_BUSY: return CVNResource.NetComBusy;
                // Any value with no case here, including a number outside the enum, gets the
                // unknown-error text.
                default: return CVNResource.UnknownError;
            }
        }

        // Shows the message of an Alacrity engine failure code.
        public static void ShowALCError(IWin32Window owner, int code)
        {
            string msg;
            // The engine codes follow NOPROCESSING (0x200) one by one: ALCOPENFAIL is 0x201 (513),
            // so 529 is ALCIMGSIZENOTMATCH and 532 is ALCNOTOPENED.
            switch ((ALCDLLRETURN)code)
            {
                case ALCDLLRETURN.ALCOPENFAIL: msg = ALCResource.ALCOpenFail; break;
                case ALCDLLRETURN.ALCINITFAIL: msg = ALCResource.ALCInitFail; break;
                case ALCDLLRETURN.ALCPARAMLOADFAIL: msg = ALCResource.ALCParamLaodFail; break;
                case ALCDLLRETURN.ALCPARAMREADFAIL: msg = ALCResource.ALCParamReadFail; break;
                case ALCDLLRETURN.ALCLOGFAIL: msg = ALCResource.ALCLogFail; break;
                case ALCDLLRETURN.ALCNORMALIZEFAIL: msg = ALCResource.ALCNormalizeFail; break;
                case ALCDLLRETURN.ALCOVERSCANFAIL: msg = ALCResource.ALCOverscanFail; break;
                case ALCDLLRETURN.ALCPADFAIL: msg = ALCResource.ALCPadFail; break;
                case ALCDLLRETURN.ALCDOSEFAIL: msg = ALCResource.ALCDoseFail; break;
                case ALCDLLRETURN.ALCENHANCEFAIL: msg = ALCResource.ALCEnhanceFail; break;
                case ALCDLLRETURN.ALCLUTFAIL: msg = ALCResource.ALCLutFail; break;
                case ALCDLLRETURN.ALCFORMATFAIL: msg = ALCResource.ALCFormatFail; break;
                case ALCDLLRETURN.ALCOUTPUTFAIL: msg = ALCResource.ALCOutputFail; break;
                case ALCDLLRETURN.ALCCLOSEFAIL: msg = ALCResource.ALCCloseFail; break;
                case ALCDLLRETURN.ALCEXTRACTFAIL: msg = ALCResource.ALCExtractFail; break;
                case ALCDLLRETURN.ALCGETVERSIONFAIL: msg = ALCResource.ALC_EGetVersionFail; break;
                case ALCDLLRETURN.ALCIMGSIZENOTMATCH: msg = ALCResource.ALC_EImgeSizeNotMatch; break;
                case ALCDLLRETURN.ALCINVALIDIMAGETYPE: msg = ALCResource.ALC_EInvalidImageType; break;
                case ALCDLLRETURN.ALCINVALIDSTATE: msg = ALCResource.ALC_EInvalidState; break;
                case ALCDLLRETURN.ALCNOTOPENED: msg = ALCResource.ALC_ENotOpened; break;
                // Codes such as IMAGE, or any value that a Main result uses, fall here too.
                default: msg = ALCResource.UnknownError; break;
            }
            ShowError(owner, msg);
        }

        public static void ShowError(IWin32Window owner, string msg)
        {
            Show(owner, msg, MessageBoxIcon.Error);
        }

        public static void ShowError(IWin32Window owner, Exception ex)
        {
            Show(owner, ex, MessageBoxIcon.Error);
        }

        public static void ShowInformation(IWin32Window owner, string msg)
        {
            Show(owner, msg, MessageBoxIcon.Information);
        }

        public static void Show(IWin32Window owner, Exception ex, MessageBoxIcon icon)
        {
            // Only the exception's message is shown, not its type or stack trace.
            Show(owner, ex.Message, icon);
        }

        private static void Show(IWin32Window owner, string msg, MessageBoxIcon icon)
        {
            // The flag is set before the modal box opens, so it is already true while the user
            // reads it.
            MsgShown = true;
            // Every box has the same caption and a lone OK button.
            MessageBox.Show(owner, msg, "CRystalViewNetCOM", MessageBoxButtons.OK, icon);
        }
    }
}
