namespace Bookshelf.Base
{
    /// <summary>What the book services tell about a user.</summary>
    public class UserInfo
    {
        private readonly string fEmail;

        public UserInfo(string inEmail)
        {
            fEmail = inEmail;
        }

        public string Email
        {
            get { return fEmail; }
        }
    }
}
