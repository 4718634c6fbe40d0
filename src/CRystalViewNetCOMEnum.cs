/*
 * Defines the values passed across the COM boundary: a fixed-layout record describing each
 * extracted image, and the enumerations for status events, option flags and method return codes.
 * Callers receive the enumerations as plain integers.
 */
using System;

using System.Runtime.InteropServices;
using System.ComponentModel;

namespace CRystalViewNetCOM
{
    #region Information passed back and forth between COM interface and CRystalView.NET

    //----------------------------------------------------------------------------
    //
    //  Type:       ImgAttb
    //  
    //	Description:The structure is used for return to the client (RadiologyCOM caller for images
    //              to be extracted. Each image extracted comes out with this kind of
    //              information regarding image parameters.
    //----------------------------------------------------------------------------
    [StructLayout(LayoutKind.Sequential, Pack=2)]
    [ComVisible(false)]
    public struct ImgAttb
    {
       /// <summary>
       /// ByValTStr embeds each string as a fixed character array of SizeConst elements. The
       /// marshaller keeps at most SizeConst minus one characters plus a terminator, so a cassette
       /// ID longer than 32 characters is cut. With the default ANSI character set the five arrays
       /// take 289 bytes, so Pack=2 puts one padding byte before nSpeedClass.
       /// </summary>
       [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
       public string szCassetteID;
       [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 192)]
       public string szProtocol;
       [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
       public string szPixelSpacing;
       [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
       public string szRelativeXRayExpo;
       [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
       public string szCassetteSize;

       public UInt16 nSpeedClass;
       public UInt16 nImgRows;
       public UInt16 nImgCols;
       public UInt16 nBitsAllocated;
       public UInt16 nBitsStored;
       public UInt16 nHighBit;
       public UInt16 nMinPixel;
       public UInt16 nMaxPixel;
    };
    #endregion

    public enum ComFlags
    {
       /// <summary>
       /// SetFlag accepts this flag type and does nothing with it.
       /// </summary>
       EXTRACT_IMAGE_ADDED,
    }

    public enum ComStatus
    {
        ERROR, LOADING, PROCESSING, DONE, EXTRACTING
    }

    /// <summary>
    /// Every wrapper method returns these members cast to int and compares against (int)SUCCESS.
    /// The numbers follow declaration order: SUCCESS 0, FAIL 1 and so on. Reordering or inserting
    /// members changes the codes callers see.
    /// </summary>
    public enum ComReturn
    {
        SUCCESS,
        FAIL,
        EXAM_FILE_NOT_FOUND,
        BAD_EXAM_FILE,
        INTERFACE_DISABLE,
        LANGUAGE_NOT_SUPPORTED,
        INVALID_LANGUAGE,
        ALACRITY_ERROR,
        DATA_FILE_NOT_FOUND,
        INVALID_DATA_FILE,
        INVALID_EXAM_TYPE,
        MEM_ALLOC_ERROR,
        NETCOM_BUSY,
        INVALID_IMG_NUMBER,
        BAD_SEG_IMG_VERSION
    }
}
