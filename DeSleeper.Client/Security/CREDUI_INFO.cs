using System;
using System.Runtime.InteropServices;

namespace DeSleeper.Client.Security
{
    /// <summary>
    /// Layout must match the native CredUI structure field for field, so fields must not be
    /// reordered or removed; cbSize must be set to Marshal.SizeOf of this struct before the call,
    /// and the strings marshal as UTF-16.
    /// </summary>
    internal struct CREDUI_INFO
    {
        /// <summary>
        ///     Set this field to the size, in bytes, of the structure.
        /// </summary>
        public int cbSize;

        /// <summary>
        ///     Specifies a handle to the parent window to the dialog box.
        /// </summary>
        public IntPtr hwndParent;

        /// <summary>
        ///     Pointer to a null-terminated string to be displayed above the username and password edit controls.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszMessageText;

        /// <summary>
        ///     Pointer to a string containing the caption for the dialog box.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszCaptionText;

        /// <summary>
        ///     Handle to a bitmap that will appear in the dialog box.
        /// </summary>
        public IntPtr hbmBanner;
    }
}
