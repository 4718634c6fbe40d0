namespace CRystalViewNetCOM
{
    // Results of Main and of the Alacrity engine. Each Main result has the value of the ComReturn of
    // the same meaning, since the COM class casts it to ComReturn to show and return it.
    enum ALCDLLRETURN
    {
        NOERROR = ComReturn.SUCCESS,
        UNEXPECTED = ComReturn.FAIL,
        EXAMINVALID = ComReturn.EXAM_FILE_NOT_FOUND,
        EXAMPROTOCOLFAILED = ComReturn.BAD_EXAM_FILE,
        ALCERROR = ComReturn.ALACRITY_ERROR,
        ALCED2NBERR = ComReturn.ALACRITY_ERROR,
        FILENOTEXIST = ComReturn.DATA_FILE_NOT_FOUND,
        FILETOSMALL = ComReturn.INVALID_DATA_FILE,
        INFILEOPEN = ComReturn.INVALID_DATA_FILE,
        EXAMPROTOCOLMISSING = ComReturn.INVALID_EXAM_TYPE,
        NOTTASK = ComReturn.NETCOM_BUSY,
        NODEVICE = ComReturn.INVALID_IMG_NUMBER,
        SEGSIMGERROR = ComReturn.BAD_SEG_IMG_VERSION,

        // flags that ExtractImage adds into retStatus
        IMAGE = 0x100,
        NOPROCESSING = 0x200,

        // the Alacrity engine's failure codes
        ALCOPENFAIL,
        ALCINITFAIL,
        ALCPARAMLOADFAIL,
        ALCPARAMREADFAIL,
        ALCLOGFAIL,
        ALCNORMALIZEFAIL,
        ALCOVERSCANFAIL,
        ALCPADFAIL,
        ALCDOSEFAIL,
        ALCENHANCEFAIL,
        ALCLUTFAIL,
        ALCFORMATFAIL,
        ALCOUTPUTFAIL,
        ALCCLOSEFAIL,
        ALCEXTRACTFAIL,
        ALCGETVERSIONFAIL,
        ALCIMGSIZENOTMATCH,
        ALCINVALIDIMAGETYPE,
        ALCINVALIDSTATE,
        ALCNOTOPENED,
    }

    // The areas of the T220 plate, in the order of the area elements of IxsavanWraps.xml.
    enum WRAPS
    {
        TRAPEZOID_NORMAL = 0,
        PAIRED_2_5x7,
        IO_4_UPPER,
        IO_4_LOWER,
        PAIRED_6x10,
        IO_2_UPPER_RIGHT,
        IO_2_UPPER_LEFT,
        IO_2_LOWER_RIGHT,
        IO_2_LOWER_LEFT,
        IO_1_UPPER,
        IO_1_LOWER = 10,
    }
}
