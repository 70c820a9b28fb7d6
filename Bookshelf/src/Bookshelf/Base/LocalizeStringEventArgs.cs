/*
 * Name and localized-string pair with no constructor, so both strings start null; both properties
 * are read-write and can be filled in after creation.
 */
namespace Bookshelf.Base
{
    using System;

    public sealed class LocalizeStringEventArgs : EventArgs
    {
        private string fName;
        private string fLocalizedString;

        public string Name
        {
            get { return this.fName; }
            set { this.fName = value; }
        }

        public string LocalizedString
        {
            get { return this.fLocalizedString; }
            set { this.fLocalizedString = value; }
        }
    }
}
