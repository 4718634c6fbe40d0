/*
 * Wraps a raw window handle as an IWin32Window, so WinForms calls can accept it as an owner.
 */
using System;
using System.Windows.Forms;

namespace CRystalViewNetCOM
{
    class WindowWrapper : IWin32Window
    {
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }

    }
}
