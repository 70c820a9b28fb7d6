/*
 * Static setters that each pass a caller-supplied icon buffer and its size to SetIcon under one
 * fixed key per icon kind. The buffer and size go on untouched, with no check here that the size
 * matches the array length. Keys are literal constants that differ from one another. The page and
 * chapter setters are the exceptions: they take kPageIcon and kChapterIcon from
 * WContentSearchResults, so they share key values with that class.
 */
namespace Bookshelf.Base
{
    public partial class WIcons
    {
        public static void SetNoteIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x6e6f7465, inBuffer, inBufferSize);
        }

        /// <summary>
        /// The resize icon and its active variant use different keys, so each state is supplied by
        /// its own call.
        /// </summary>
        public static void SetFigureResizeIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x7a6f6f6d, inBuffer, inBufferSize);
        }

        public static void SetFigureResizeActiveIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x617a756d, inBuffer, inBufferSize);
        }

        /// <summary>
        /// SetSmallFigureIcon and SetFigureIcon pass different keys, so the small and full figure
        /// images are set independently.
        /// </summary>
        public static void SetSmallFigureIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x73666967, inBuffer, inBufferSize);
        }

        /// <summary>
        /// The key comes from WContentSearchResults rather than a literal, so changing kPageIcon
        /// there changes the key this setter passes.
        /// </summary>
        public static void SetPageIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(WContentSearchResults.kPageIcon, inBuffer, inBufferSize);
        }

        public static void SetChapterIcon(byte[] inBuffer, int inBufferSize)
        {
            // Same shared-constant arrangement as SetPageIcon, using kChapterIcon.
            SetIcon(WContentSearchResults.kChapterIcon, inBuffer, inBufferSize);
        }

        public static void SetFigureIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x66696772, inBuffer, inBufferSize);
        }

        public static void SetUserBadgeIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x75736572, inBuffer, inBufferSize);
        }

        public static void SetBrokenMovieIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x6e71746d, inBuffer, inBufferSize);
        }

        public static void SetSmallMediaIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x736d6564, inBuffer, inBufferSize);
        }

        public static void SetSmallTableIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x7374626c, inBuffer, inBufferSize);
        }

        /// <summary>
        /// The normal and pressed next-page images take distinct keys, and the previous-page pair
        /// below is set up the same way.
        /// </summary>
        public static void SetNextPageIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x6e657874, inBuffer, inBufferSize);
        }

        public static void SetNextPagePressedIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x6e787450, inBuffer, inBufferSize);
        }

        public static void SetPreviousPageIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x70726576, inBuffer, inBufferSize);
        }

        public static void SetPreviousPagePressedIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x70727650, inBuffer, inBufferSize);
        }

        public static void SetBookIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x626f6f6b, inBuffer, inBufferSize);
        }

        /// <summary>
        /// SetReferenceIcon and SetReferencesIcon pass different keys, so the singular and plural
        /// setters are not aliases of one icon.
        /// </summary>
        public static void SetReferenceIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x72656672, inBuffer, inBufferSize);
        }

        public static void SetDictionaryIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x64696374, inBuffer, inBufferSize);
        }

        public static void SetURLIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x75726c20, inBuffer, inBufferSize);
        }

        public static void SetYellowbookIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x79656c6f, inBuffer, inBufferSize);
        }

        public static void SetJournalIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x6a726e6c, inBuffer, inBufferSize);
        }

        public static void SetQuestionAnswerIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x71616e73, inBuffer, inBufferSize);
        }

        public static void SetGreatBookIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x67723862, inBuffer, inBufferSize);
        }

        public static void SetManualIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x6d616e75, inBuffer, inBufferSize);
        }

        public static void SetSectionIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x73656374, inBuffer, inBufferSize);
        }

        public static void SetTermIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x7465726d, inBuffer, inBufferSize);
        }

        public static void SetReferencesIcon(byte[] inBuffer, int inBufferSize)
        {
            SetIcon(0x72656673, inBuffer, inBufferSize);
        }
    }
}
