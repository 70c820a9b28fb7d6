namespace Bookshelf.Base
{
    using System;

    /// <summary>The operating system the program runs on.</summary>
    public static class WOSVersion
    {
        public static string Platform
        {
            get { return Environment.OSVersion.Platform.ToString(); }
        }

        public static int Build
        {
            get { return Environment.OSVersion.Version.Build; }
        }

        public static bool Is64Bit
        {
            get { return Environment.Is64BitOperatingSystem; }
        }
    }
}
