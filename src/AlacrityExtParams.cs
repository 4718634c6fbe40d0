using System.Runtime.InteropServices;

namespace CRystalViewNetCOM
{
    #region Information passed back and forth 
    // structure used to pass CR image processing parameters to the Alacrity DLLs 
    [ComVisible(false)]
    public struct AlacrityExtParams
    {
        public float con;
        public float edg;
        public float lat;
        public float lex;
        public float uex;
        public float nsr;
        /// <summary>
        /// Sequential layout for passing to native code; field order must match the receiving side.
        /// </summary>
        public int lut;
    }
    #endregion
}
