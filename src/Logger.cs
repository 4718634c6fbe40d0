using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;

namespace CRystalViewNetCOM
{
    [ComVisible(false)]
    public class Logger
    {
        /// <summary>
        /// This is a relative path, so it resolves against the process working directory until
        /// AppFolder is assigned.
        /// </summary>
        private readonly string FileName = ".\\CRystalView.Log";
        private bool _logEnable = true;
        private string _szFile;
        private string _AppFolder;

        [DllImport("kernel32.dll")]
        static extern uint GetCurrentThreadId();

        public string AppFolder
        {
            get { return _AppFolder; }
            // The log path is rebuilt from the folder. Assigning null here makes Path.Combine
            // throw.
            set { _AppFolder = value ; _szFile = Path.Combine(_AppFolder, FileName); }
        }

        public Logger()
        {                   
             _szFile = FileName;
        }

        /// <summary>
        /// Writes a stamped line, for example "03/07/24 09:05:02 (0412)N msg". The date uses
        /// month/day/two-digit year. The number in brackets is the native thread id, padded to at
        /// least 4 digits.
        /// </summary>
        public void WriteLineDT( string szMsg )
        {
            string fmt = "{0} {1:d2}:{2:d2}:{3:d2} ({4:d4})N ";

            // DateTime.Now is read separately for each field, so a write that falls on a second or
            // date boundary can mix values from two instants.
            string szOut = string.Format(fmt,
                                  System.DateTime.Now.ToString("MM/dd/yy"),
                                  System.DateTime.Now.Hour, 
                                  System.DateTime.Now.Minute,
                                  System.DateTime.Now.Second,
                                  GetCurrentThreadId());

            szOut += szMsg;
            if (_logEnable)
            {
                // FileShare.None means a second writer that opens the file at the same moment gets
                // an IOException instead of waiting. If an exception happens before Close, the
                // handle is left open.
                FileStream fs = new FileStream(_szFile, FileMode.Append, FileAccess.Write, FileShare.None); 

                StreamWriter sw = new StreamWriter(fs);
                sw.WriteLine(szOut);
                sw.Close();
            }
        }

        /// <summary>
        /// Same stamp as WriteDT's sibling WriteLineDT, but with no line break, so the next Write
        /// continues the same line.
        /// </summary>
        public void WriteDT(string szMsg)
        {
            string fmt = "{0} {1:d2}:{2:d2}:{3:d2} ({4:d4})N ";

            string szOut = string.Format(fmt,
                                  System.DateTime.Now.ToString("MM/dd/yy"),
                                  System.DateTime.Now.Hour,
                                  System.DateTime.Now.Minute,
                                  System.DateTime.Now.Second,
                                  GetCurrentThreadId());

            szOut += szMsg;

            if (_logEnable)
            {
                FileStream fs = new FileStream(_szFile, FileMode.Append, FileAccess.Write, FileShare.None);

                StreamWriter sw = new StreamWriter(fs);

                sw.Write(szOut);
                sw.Close();
            }
                              
        }

        /// <summary>
        /// Adds the "N " prefix without any timestamp.
        /// </summary>
        public void WriteLine(string szMsg)
        {
            if (_logEnable)
            {
                FileStream fs = new FileStream(_szFile, FileMode.Append, FileAccess.Write, FileShare.None); 

                StreamWriter sw = new StreamWriter(fs);
                sw.WriteLine( "N " + szMsg);
                sw.Close();
            }
        }

        public void Write(string szMsg)
        {
            if (_logEnable)
            {
                FileStream fs = new FileStream(_szFile, FileMode.Append, FileAccess.Write, FileShare.None); 

                StreamWriter sw = new StreamWriter(fs);

                sw.Write( "N " + szMsg);
                sw.Close();
            }
        }
    }

}
