namespace Bookshelf.Base
{
    /// <summary>A tool tip: its text and, for a book, a picture (PNG bytes) with its caption.</summary>
    public class WToolTip
    {
        private readonly string fText;
        private byte[] fImage;
        private string fImageCaption;

        internal WToolTip(string inText)
        {
            fText = inText ?? string.Empty;
        }

        public string GetText()
        {
            return fText;
        }

        public void SetImage(byte[] inImage, int inLength, string inCaption)
        {
            fImage = new byte[inLength];
            System.Array.Copy(inImage, fImage, inLength);
            fImageCaption = inCaption;
        }
    }
}
