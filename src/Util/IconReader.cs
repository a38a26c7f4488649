/*
 * Asks the Windows shell, through SHGetFileInfo, for the icon it shows for a file extension, with
 * no real file needed, and turns an Icon into a WPF ImageSource. GetFileIcon copies the shell's
 * icon and frees the shell's handle, so the caller owns the returned Icon and must keep it
 * undisposed while ConvertFromIcon reads its handle.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Belnolia.UI.Bloodsuger.Util
{
    /// <summary>
    /// Reads the Windows shell's icon of a file type.
    /// </summary>
    public static class IconReader
    {
        public enum IconSize
        {
            /// <summary>
            /// These values match the shell's large- and small-icon flags, so the size is ORed
            /// straight into the flags.
            /// </summary>
            LARGE = 0,
            SMALL = 1,
        }

        private const uint SHGFI_ICON = 0x100;
        /// <summary>
        /// With this flag the shell judges only the name and the given attributes, and never looks
        /// for the file on disk.
        /// </summary>
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint SHGFI_LINKOVERLAY = 0x8000;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        /// <summary>
        /// The layout must match the native Unicode structure: with CharSet.Unicode the two strings
        /// marshal as fixed buffers of 260 and 80 wide characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string path, uint attributes, ref SHFILEINFO info, uint size, uint flags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr icon);

        /// <summary>
        /// The icon of files with the extension ext (with its dot; null for a name with no dot).
        /// </summary>
        public static Icon GetFileIcon(string ext, IconSize size, bool linkOverlay)
        {
            // For example, SMALL with linkOverlay true gives 0x100 | 0x10 | 0x1 | 0x8000 = 0x8111.
            uint flags = SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | (uint)size;
            if (linkOverlay)
            {
                flags |= SHGFI_LINKOVERLAY;
            }
            SHFILEINFO info = new SHFILEINFO();
            // The name only carries the extension: ".pdf" gives "file.pdf", and a null ext gives
            // "file", which has no extension.
            SHGetFileInfo("file" + ext, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info), flags);
            // Icon.FromHandle does not own the shell's handle, so the clone is taken before
            // DestroyIcon frees that handle.
            Icon icon = (Icon)Icon.FromHandle(info.hIcon).Clone();
            DestroyIcon(info.hIcon);
            return icon;
        }

        public static ImageSource ConvertFromIcon(Icon icon)
        {
            // Int32Rect.Empty takes the whole icon at its own size.
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
