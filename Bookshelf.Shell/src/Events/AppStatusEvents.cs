/*
 * Declares enums that label application status events. They cover which view to open, content
 * categories, library folder and device changes, download and file-copy progress, highlight and
 * highlighter changes, and license-update progress. No member has an explicit value, so members
 * are numbered from zero in declaration order, and reordering them changes those numbers.
 */
using Bookshelf.Base;

namespace Bookshelf.Shell.Events
{
	public enum ViewKind
	{
		AboutDialog,
		ActivationHelp,
		ActivityList,
		Bookshelf,
		DebugDialog,
		ForgotPassword,
		MyAccount,
		PreferencesDialog,
		PrivacyPolicy,
		Registration,
		SendFeedback,
		Store,
		SubscribeDialog,
		Support,
		TermsQuickLookup,
        WebLink,
		Update
	}

    public enum CategoryKind
    {
        Welcome,
        References,
        Asset
    }

	public enum LibraryFolderState
	{
		Added,
		Removed,
	}

	public enum DeviceEventKind
	{
		MediaInserted,
		MediaRemoved,
		RemoveableDiskAdded,
		RemoveableDiskRemoved,
		NetworkAdded,
		NetworkRemoved,
	}

    public enum DownloadFileState
    {
        Added,
        Started,
        Ended,
        Success,
        Canceled,
        Failed
    }

    /// <summary>
    /// Same member sequence as DownloadFileState, so equal names map to equal numbers across the
    /// two enums.
    /// </summary>
    public enum CopyFileState
    {
        Added,
        Started,
        Ended,
        Success,
        Canceled,
        Failed
    }

    public enum HighlightStatus
    {
        Added,
        Removed,
        Changed
    }

    public enum HighlighterStatus
    {
        Added,
        Removed,
        Changed,
        Resetting
    }

    public enum UpdateLicenseState
    {
        Started,
        Dismissed,
        Finished,
        Error,
        Updated,
        Success
    }
}
