using System.Collections.Generic;

namespace Bookshelf.Base
{
    // The other halves of the handle classes over native objects: resetting a handle hands its old object to the
    // engine's delete, and disposing a handle resets it.

    internal partial class DashViewHandle
    {
        public unsafe void Reset(vst.DashView* ptr)
        {
            vst.DashView* old = fPtr;
            if (ptr != old)
            {
                fPtr = ptr;
                if (old != null)
                {
                    Module1.delete(old);
                }
            }
        }

        private void ReleaseNative()
        {
            Reset();
        }
    }

    internal partial class HighlightHandle
    {
        public unsafe void Reset(dorrezo.Highlight* ptr)
        {
            dorrezo.Highlight* old = fPtr;
            if (ptr != old)
            {
                fPtr = ptr;
                if (old != null)
                {
                    Module1.delete(old);
                }
            }
        }

        private void DeleteTarget()
        {
            Reset();
        }
    }

    internal partial class LicenseUpdateHandle
    {
        public unsafe void Reset(dorrezo.LicenseUpdate* ptr)
        {
            dorrezo.LicenseUpdate* old = fPtr;
            if (ptr != old)
            {
                fPtr = ptr;
                if (old != null)
                {
                    Module1.delete(old);
                }
            }
        }

        private void nxd()
        {
            Reset();
        }
    }

    internal partial class LinkHandle
    {
        public unsafe void Reset(dorrezo.VSTILink* ptr)
        {
            dorrezo.VSTILink* old = fPtr;
            if (ptr != old)
            {
                fPtr = ptr;
                if (old != null)
                {
                    Module1.delete(old);
                }
            }
        }

        private void DeleteTarget()
        {
            Reset();
        }
    }

    internal partial class SearchResultsHandle
    {
        public unsafe void Reset(dorrezo.VBKPictureBook.SearchResults* ptr)
        {
            dorrezo.VBKPictureBook.SearchResults* old = fPtr;
            if (ptr != old)
            {
                fPtr = ptr;
                if (old != null)
                {
                    Module1.delete(old);
                }
            }
        }

        private void ReleaseNative()
        {
            Reset();
        }
    }

    internal partial class PdfViewHolder
    {
        public unsafe void Reset(dorrezo.PDFView* ptr)
        {
            dorrezo.PDFView* old = fPtr;
            if (ptr != old)
            {
                fPtr = ptr;
                if (old != null)
                {
                    Module1.delete(old);
                }
            }
        }

        private void OnDispose()
        {
            Reset();
        }
    }

    internal partial class ToolTipInfoHandle
    {
        private void DeleteTarget()
        {
            Reset();
        }
    }

    internal partial class NativeRefHandle
    {
        private void ReleaseNative()
        {
            Reset();
        }
    }

    internal partial class ScopedNativePointer
    {
        private void ReleaseNative()
        {
            Reset();
        }
    }

    internal partial class HighlightRtfHandle
    {
        private void ReleaseNative()
        {
            Reset();
        }
    }

    internal partial class PhHandle
    {
        private void ReleaseNative()
        {
            Reset();
        }
    }

    internal partial class PiHandle
    {
        private void ReleaseNative()
        {
            Reset();
        }
    }

    internal partial class PkHandle
    {
        private void ReleaseNative()
        {
            Reset();
        }
    }

    internal partial class PmHandle
    {
        private void ReleaseNative()
        {
            Reset();
        }
    }

    internal partial class PnHandle
    {
        private void ReleaseNative()
        {
            Reset();
        }
    }

    internal partial class SharedPtrHolder
    {
        private void OnDispose()
        {
            Reset();
        }
    }

    internal partial class WeakPtrHolder
    {
        private void OnDispose()
        {
            Reset();
        }
    }

    internal partial class SharedNativeRef
    {
        private void ReleaseUnmanagedResources()
        {
            Reset();
        }
    }

    internal partial class NativeRefHolder
    {
        private void ReleaseUnmanagedResources()
        {
            Reset();
        }
    }

    internal partial class SharedNativeHolder
    {
        private void ReleaseUnmanagedResources()
        {
            Reset();
        }
    }

    internal partial class BookItemsManagerHolder
    {
        private void ReleaseUnmanagedResources()
        {
            Reset();
        }
    }

    public partial class WIcons
    {
        private static readonly Dictionary<int, byte[]> fIcons = new Dictionary<int, byte[]>();

        /// <summary>Keeps the first <paramref name="size"/> bytes of an icon under its tag for the renderer.</summary>
        private static void SetIcon(int tag, byte[] buffer, int size)
        {
            byte[] icon = new byte[size];
            System.Array.Copy(buffer, icon, size);
            lock (fIcons)
            {
                fIcons[tag] = icon;
            }
        }

        /// <summary>The icon kept under a tag as an image, or null when none was given.</summary>
        internal static System.Drawing.Image GetImage(int tag)
        {
            byte[] icon;
            lock (fIcons)
            {
                if (!fIcons.TryGetValue(tag, out icon))
                {
                    return null;
                }
            }
            return System.Drawing.Image.FromStream(new System.IO.MemoryStream(icon));
        }
    }
}
