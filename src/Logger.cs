/*
 * Appends log text to CRystalView.Log, which is resolved against the current directory until
 * AppFolder is set and then sits in that folder. Each call opens the file in append mode, writes
 * and closes it, so nothing is buffered between calls. WriteLineDT and WriteDT put the date, time
 * and thread id before the message; WriteLine and Write put only "N ".
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;

namespace CRystalViewNetCOM
{
    [ComVisible(false)]
    public class Logger
    {
        private readonly string FileName = ".\\CRystalView.Log";
        private bool _logEnable = true;
        private string _szFile;
        private string _AppFolder;

        [DllImport("kernel32.dll")]
        static extern uint GetCurrentThreadId();

        public string AppFolder
        {
            get { return _AppFolder; }
            // The log path is recomputed only here; a null folder makes Path.Combine throw.
            set { _AppFolder = value ; _szFile = Path.Combine(_AppFolder, FileName); }
        }

        public Logger()
        {                   
             _szFile = FileName;
        }

        public void WriteLineDT( string szMsg )
        {
            // Hours, minutes and seconds are padded to two digits and the thread id to at least
            // four, so thread 7 at 9:05:03 gives "09:05:03 (0007)N ". The "/" in the date format
            // becomes the current culture's date separator.
            string fmt = "{0} {1:d2}:{2:d2}:{3:d2} ({4:d4})N ";

            // The clock is read once, so all fields come from one instant.
            DateTime now = System.DateTime.Now;
            string szOut = string.Format(fmt,
                                  now.ToString("MM/dd/yy"),
                                  now.Hour, 
                                  now.Minute,
                                  now.Second,
                                  GetCurrentThreadId());

            szOut += szMsg;
            if (_logEnable)
            {
                // FileShare.None means a second writer that opens the file at the same moment gets
                // an IOException instead of waiting. The writer closes the file even when a write
                // fails.
                FileStream fs = new FileStream(_szFile, FileMode.Append, FileAccess.Write, FileShare.None); 

                using (StreamWriter sw = new StreamWriter(fs))
                    sw.WriteLine(szOut);
            }
        }

        /// <summary>
        /// Same prefix as WriteLineDT but with no line end, so the next write continues on the same
        /// line.
        /// </summary>
        public void WriteDT(string szMsg)
        {
            string fmt = "{0} {1:d2}:{2:d2}:{3:d2} ({4:d4})N ";

            DateTime now = System.DateTime.Now;
            string szOut = string.Format(fmt,
                                  now.ToString("MM/dd/yy"),
                                  now.Hour,
                                  now.Minute,
                                  now.Second,
                                  GetCurrentThreadId());

            szOut += szMsg;

            if (_logEnable)
            {
                FileStream fs = new FileStream(_szFile, FileMode.Append, FileAccess.Write, FileShare.None);

                using (StreamWriter sw = new StreamWriter(fs))
                    sw.Write(szOut);
            }
                              
        }

        /// <summary>
        /// No timestamp, only the "N " prefix and a line end.
        /// </summary>
        public void WriteLine(string szMsg)
        {
            if (_logEnable)
            {
                FileStream fs = new FileStream(_szFile, FileMode.Append, FileAccess.Write, FileShare.None); 

                using (StreamWriter sw = new StreamWriter(fs))
                    sw.WriteLine( "N " + szMsg);
            }
        }

        public void Write(string szMsg)
        {
            if (_logEnable)
            {
                FileStream fs = new FileStream(_szFile, FileMode.Append, FileAccess.Write, FileShare.None); 

                using (StreamWriter sw = new StreamWriter(fs))
                    sw.Write( "N " + szMsg);
            }
        }
    }

}
