namespace Bookshelf.Base
{
    /// <summary>
    /// The epub:// protocol of the embedded browser. The protocol handler itself is part of the renderer, which is not
    /// rebuilt: this keeps whether it is registered and the header printed pages carry.
    /// </summary>
    public static class WEPUBHttpAPP
    {
        private static int fRegistrations;
        private static string fPrintHeader = string.Empty;

        internal static bool IsRegistered
        {
            get { return fRegistrations > 0; }
        }

        internal static string PrintHeader
        {
            get { return fPrintHeader; }
        }

        public static void Register()
        {
            fRegistrations++;
        }

        public static void Unregister()
        {
            if (fRegistrations > 0)
            {
                fRegistrations--;
            }
        }

        public static void SetPrintHeader(string inHeader)
        {
            fPrintHeader = inHeader ?? string.Empty;
        }
    }
}
