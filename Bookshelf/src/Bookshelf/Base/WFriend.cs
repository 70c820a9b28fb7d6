namespace Bookshelf.Base
{
    /// <summary>A person the user shares notes with.</summary>
    public class WFriend
    {
        private readonly string fName;
        private readonly string fEmail;
        private readonly bool fHasValidAccount;

        public WFriend(string inName, string inEmail, bool inHasValidAccount)
        {
            fName = inName;
            fEmail = inEmail;
            fHasValidAccount = inHasValidAccount;
        }

        public string Name
        {
            get { return fName; }
        }

        public string Email
        {
            get { return fEmail; }
        }

        /// <summary>Whether the book services know an account for the e-mail address.</summary>
        public bool HasValidAccount
        {
            get { return fHasValidAccount; }
        }
    }
}
