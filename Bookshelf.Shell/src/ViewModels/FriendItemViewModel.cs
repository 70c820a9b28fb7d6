/*
 * Holds an immutable friend entry with name, email and registration status. It compares entries by
 * a chosen field for column sorting and supplies accessible text through ToString.
 */
using Caliburn.Micro;
using Bookshelf.Shell.Properties;

namespace Bookshelf.Shell.ViewModels
{
	public class FriendItemViewModel : PropertyChangedBase
	{
		private readonly string fName;
		private readonly string fEmail;
		private readonly bool fIsRegistered;

		private const string FriendName = "FriendName";
		private const string FriendEmail = "FriendEmail";

		public FriendItemViewModel(string name, string email, bool isRegistered)
		{
			fName = name;
			fEmail = email;
			fIsRegistered = isRegistered;
		}

		public string Name
		{
			get
			{
				return fName;
			}
		}

		public string Email
		{
			get
			{
				return fEmail;
			}
		}

		public bool IsRegistered
		{
			get
			{
				return fIsRegistered;
			}
		}

		/// <summary>
		/// Any field key other than "FriendName" or "FriendEmail" falls back to IsRegistered. For
		/// that field, false sorts before true, so an unregistered friend compared with a
		/// registered one returns a negative value.
		/// </summary>
		public int CompareTo(FriendItemViewModel other, string field)
		{
			int result;
			if(field.Equals(FriendName))
			{
				result = Name.CompareTo(other.Name);
			}
			else if(field.Equals(FriendEmail))
			{
				result = Email.CompareTo(other.Email);
			}
			else
			{
				result = IsRegistered.CompareTo(other.IsRegistered);
			}
			return result;
		}

		public override string ToString()
		{
			// Fills FriendAltText with the name, the email and the localized registered or
			// not-registered wording.
			return string.Format(Resources.FriendAltText, Name, Email, IsRegistered ? Resources.Registered : Resources.NotRegistered);
		}
	}
}
