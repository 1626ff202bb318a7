/*
 * Moves enhanced metafiles between a GDI+ Metafile and the Windows clipboard through user32 and
 * gdi32 calls. Both directions work on a copy of the metafile handle, because the clipboard owns
 * handles passed to SetClipboardData and handles returned by GetClipboardData.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Brireria.Base.Utils.Helper.Office
{
    public static class ClipboardMetafileHelper
    {
        /// <summary>
        /// Standard Windows clipboard format identifier for enhanced metafiles.
        /// </summary>
        const int CF_ENHMETAFILE = 14;

        [DllImport("user32.dll")]
        static extern bool OpenClipboard(IntPtr hWndNewOwner);

        [DllImport("user32.dll")]
        static extern bool EmptyClipboard();

        [DllImport("user32.dll")]
        static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

        [DllImport("user32.dll")]
        static extern bool CloseClipboard();

        [DllImport("gdi32.dll")]
        static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, IntPtr hNULL);

        [DllImport("gdi32.dll")]
        static extern bool DeleteEnhMetaFile(IntPtr hemf);

        [DllImport("user32.dll")]
        private static extern Int32 IsClipboardFormatAvailable(Int32 wFormat);

        [DllImport("user32.dll")]
        private static extern IntPtr GetClipboardData(Int32 wFormat);

        public static bool PutEnhMetafileOnClipboard(IntPtr hWnd, Metafile mf)
        {
            bool bResult = false;
            IntPtr hEMF, hEMF2;
            hEMF = mf.GetHenhmetafile();
            // A zero handle means no metafile handle could be obtained, so false is returned
            // without touching the clipboard.
            if (hEMF.Equals(new IntPtr(0)))
                return bResult;
            // The copy is what goes on the clipboard, which takes ownership of it once
            // SetClipboardData succeeds.
            hEMF2 = CopyEnhMetaFile(hEMF, new IntPtr(0));
            if (!hEMF2.Equals(new IntPtr(0)))
            {
                if (OpenClipboard(hWnd))
                {
                    if (EmptyClipboard())
                    {
                        IntPtr hRes = SetClipboardData(CF_ENHMETAFILE, hEMF2);
                        // The call counts as a success only when SetClipboardData hands back the
                        // same handle it was given.
                        bResult = hRes.Equals(hEMF2);
                        CloseClipboard();
                    }
                }
            }
            // The handle taken from the Metafile is deleted on every path past the zero check,
            // whether or not the clipboard step worked.
            DeleteEnhMetaFile(hEMF);
            return bResult;
        }

        public static Metafile GetEnhMetafileOnClipboard(IntPtr hWnd)
        {
            Metafile NMeta = null;
            // Returns null when the clipboard cannot be opened or holds no enhanced metafile. The
            // finally closes the clipboard even if building the Metafile throws.
            if (OpenClipboard(hWnd))
            {
                try
                {
                    if (IsClipboardFormatAvailable(CF_ENHMETAFILE) != 0)
                    {
                        // The copy is needed because the clipboard keeps owning its own handle.
                        // Passing true makes the new Metafile delete the copy when it is disposed.
                        IntPtr hEMF = CopyEnhMetaFile(GetClipboardData(CF_ENHMETAFILE), new IntPtr(0));
                        NMeta = new Metafile(hEMF, true);
                    }
                }
                finally
                {
                    CloseClipboard();
                }
            }
            return NMeta;
        }
    }
}
