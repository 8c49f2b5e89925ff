/*
 * Sequential-layout copies of Win32 notification structures, so that a WM_NOTIFY lParam can be
 * marshaled into an NMHDR or an NMLISTVIEW.
 */
using System;
using System.Runtime.InteropServices;

namespace CymeVia.WinForms
{
    // shared structures:

    [StructLayout(LayoutKind.Sequential)]
    internal struct POINT
    {
        int x;
        int y;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NMHDR
    {
        public IntPtr hwndFrom;
        public UIntPtr idFrom;
        public int code;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NMLISTVIEW
    {
        /// <summary>
        /// hdr must stay the first field, so an NMLISTVIEW pointer can also be read as an NMHDR to
        /// check its code.
        /// </summary>
        public NMHDR hdr;
        public int iItem;
        public int iSubItem;
        public UInt32 uNewState;
        public UInt32 uOldState;
        public UInt32 uChanged;
        public POINT ptAction;
        public IntPtr lParam;
    }
}
