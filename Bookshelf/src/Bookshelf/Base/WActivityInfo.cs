/*
 * Holds one activity record as four strings (timestamp, description, status and message), set once
 * in the constructor and exposed through read-only properties.
 */
namespace Bookshelf.Base
{
    public class WActivityInfo
    {
        public string Timestamp
        {
            get
            {
                return fTimestamp;
            }
        }

        public string Desc
        {
            get
            {
                return fDesc;
            }
        }

        public string Status
        {
            get
            {
                return fStatus;
            }
        }

        public string Message
        {
            get
            {
                return fMessage;
            }
        }

        /// <summary>
        /// Values are stored as given, including null, with no parsing or validation, so Timestamp
        /// is whatever text the caller passed.
        /// </summary>
        public WActivityInfo(string inTimestamp, string inDesc, string inStatus, string inMessage)
        {
            fTimestamp = inTimestamp;
            fDesc = inDesc;
            fStatus = inStatus;
            fMessage = inMessage;
        }

        private string fTimestamp;
        private string fDesc;
        private string fStatus;
        private string fMessage;
    }
}
