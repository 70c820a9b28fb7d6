/*
 * Event data holding a single message string, fixed at construction and exposed only through the
 * read-only Message property.
 */
namespace Bookshelf.Base
{
    using System;

    public sealed class LicenseUpdateErrorEventArgs : EventArgs
    {
        public LicenseUpdateErrorEventArgs(string inMessage)
        {
            this.fMessage = inMessage;
        }

        private string fMessage;
        public string Message
        {
            get { return this.fMessage; }
        }
    }
}
