namespace Bookshelf.Base
{
    using System;

    /// <summary>
    /// Lets the engine ask the program for its texts: LocalizeString is raised with the name; the program fills in
    /// LocalizedString.
    /// </summary>
    public class WLocalizeStringRequest : IEventObserver
    {
        private static event EventHandler<LocalizeStringEventArgs> fRequested;

        public event EventHandler<LocalizeStringEventArgs> LocalizeString
        {
            add { fRequested += value; }
            remove { fRequested -= value; }
        }

        /// <summary>The program's text for the name, or the fallback when it has none.</summary>
        internal static string Localize(string inName, string inFallback)
        {
            var handler = fRequested;
            if (handler == null)
            {
                return inFallback;
            }
            var e = new LocalizeStringEventArgs { Name = inName };
            handler(null, e);
            return string.IsNullOrEmpty(e.LocalizedString) ? inFallback : e.LocalizedString;
        }
    }
}
