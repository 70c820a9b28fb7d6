using System.Windows;
using Bookshelf.Base;

namespace Bookshelf.Shell.Events
{
	#region Application

	public class BookshelfInitializedEvent
	{
	}

	public class ShutdownEvent
	{
	}

	public class FullScreenToggleEvent
	{
		public FullScreenToggleEvent(Window window)
		{
			Window = window;
		}

		public Window Window { get; private set; }
	}

	public class BookshelfVersionCheckEvent
	{
		public BookshelfVersionCheckEvent(bool showMessage)
		{
			ShowMessage = showMessage;
		}

		public bool ShowMessage { get; private set; }
	}

	public class AssetVersionCheckEvent
	{
		public AssetVersionCheckEvent(string assetUrl, string redirectUrl, bool useBuildServer, bool showMessage)
		{
			AssetUrl = assetUrl;
			RedirectUrl = redirectUrl;
			UseBuildServer = useBuildServer;
			ShowMessage = showMessage;
		}

		public string AssetUrl { get; private set; }
		public string RedirectUrl { get; private set; }
		public bool UseBuildServer { get; private set; }
		public bool ShowMessage { get; private set; }
	}

	public class DownloadUpdateEvent
	{
		public DownloadUpdateEvent(string url, string path)
		{
			URL = url;
			Path = path;
		}

		public string URL { get; private set; }
		public string Path { get; private set; }
	}

	public class MalwareDetectedEvent
	{
	}

	public class NetworkAvailabilityEvent
	{
		public NetworkAvailabilityEvent(bool isAvailable, bool hasNetAddress)
		{
			IsAvailable = isAvailable;
			HasNetAddress = hasNetAddress;
		}

		public bool IsAvailable { get; private set; }
		public bool HasNetAddress { get; private set; }
	}

	public class ScreenReaderStatusRequestEvent
	{
	}

	public class ScreenReaderStatusEvent
	{
		public ScreenReaderStatusEvent(bool isEnabled)
		{
			IsEnabled = isEnabled;
		}

		public bool IsEnabled { get; private set; }
	}

	public class NavigateEvent
	{
		public NavigateEvent(string url)
		{
			URL = url;
		}

		public string URL { get; private set; }
	}

	public class OpenLocalFileEvent
	{
		public OpenLocalFileEvent(string path)
		{
			Path = path;
		}

		public string Path { get; private set; }
	}

	public class ShowWebViewEvent
	{
		public ShowWebViewEvent(string url)
		{
			URL = url;
			ContentType = "text/html";
		}

		public string URL { get; private set; }
		public bool RequiresRedirect { get; set; }
		public bool SupportBackButton { get; set; }
		public string ContentType { get; set; }
	}

	public class EditFriendsEvent
	{
	}

	public class BookColorChangedEvent
	{
	}

	public class NotesStatsEvent
	{
		public NotesStatsEvent(int noteDelta, int highlightDelta)
		{
			NoteDelta = noteDelta;
			HighlightDelta = highlightDelta;
		}

		public int NoteDelta { get; private set; }
		public int HighlightDelta { get; private set; }
	}

	public class ShowNoteEvent
	{
		public ShowNoteEvent(WAnnotation annotation)
		{
			Annotation = annotation;
		}

		public WAnnotation Annotation { get; private set; }
	}

	#endregion

	#region Preferences and collections

	public class CoverViewEnabledChangedEvent
	{
	}

	public class DefaultContentFolderChangedEvent
	{
	}

	public class PageSyncChangedEvent
	{
	}

	public class NoteSyncChangedEvent
	{
	}

	public class CollectionVisibilityChangedEvent
	{
	}

	public class CollectionsChangedEvent
	{
	}

	public class LibraryFolderEvent
	{
		public LibraryFolderEvent(LibraryFolderState state, string folderPath)
		{
			State = state;
			FolderPath = folderPath;
		}

		public LibraryFolderState State { get; private set; }
		public string FolderPath { get; private set; }
	}

	public class DeviceEvent
	{
		public DeviceEvent(DeviceEventKind kind, string drive)
		{
			Kind = kind;
			Drive = drive;
		}

		public DeviceEventKind Kind { get; private set; }
		public string Drive { get; private set; }
	}

	#endregion

	#region Copy and download

	public class CopyFileBusyChangedEvent
	{
		public CopyFileBusyChangedEvent(bool busy)
		{
			Busy = busy;
		}

		public bool Busy { get; private set; }
	}

	public class CopyFileEvent
	{
		public CopyFileEvent(CopyFileState copyState, string assetUrl) : this(copyState, assetUrl, string.Empty)
		{
		}

		public CopyFileEvent(CopyFileState copyState, string assetUrl, string message)
		{
			CopyState = copyState;
			AssetUrl = assetUrl;
			Message = message;
		}

		public CopyFileState CopyState { get; private set; }
		public string AssetUrl { get; private set; }
		public string Message { get; private set; }
	}

	public class CopyFileProgressEvent
	{
		public CopyFileProgressEvent(string assetUrl, int max, int pos)
		{
			AssetUrl = assetUrl;
			Max = max;
			Pos = pos;
		}

		public string AssetUrl { get; private set; }
		public int Max { get; private set; }
		public int Pos { get; private set; }
		public float Progress { get { return Max > 0 ? (float)Pos / Max : 0; } }
	}

	public class DownloadFileBusyChangedEvent
	{
		public DownloadFileBusyChangedEvent(bool busy)
		{
			Busy = busy;
		}

		public bool Busy { get; private set; }
	}

	public class DownloadFileHistoryChangedEvent
	{
	}

	public class DownloadFileEvent
	{
		public DownloadFileEvent(DownloadFileState copyState, string assetUrl) : this(copyState, assetUrl, string.Empty)
		{
		}

		public DownloadFileEvent(DownloadFileState copyState, string assetUrl, string message)
		{
			CopyState = copyState;
			AssetUrl = assetUrl;
			Message = message;
		}

		public DownloadFileState CopyState { get; private set; }
		public string AssetUrl { get; private set; }
		public string Message { get; private set; }
	}

	public class DownloadFileProgressEvent
	{
		public DownloadFileProgressEvent(string assetUrl, int max, int pos)
		{
			AssetUrl = assetUrl;
			Max = max;
			Pos = pos;
		}

		public string AssetUrl { get; private set; }
		public int Max { get; private set; }
		public int Pos { get; private set; }
		public float Progress { get { return Max > 0 ? (float)Pos / Max : 0; } }
	}

	public class ReleaseBookEvent
	{
		public ReleaseBookEvent(string assetUrl)
		{
			AssetUrl = assetUrl;
		}

		public string AssetUrl { get; private set; }
	}

	#endregion

	#region Highlights and note sharing

	public class HighlightEvent
	{
		public HighlightEvent(HighlightStatus status, WAnnotation highlight, int id)
		{
			Status = status;
			Highlight = highlight;
			Id = id;
		}

		public HighlightStatus Status { get; private set; }
		public WAnnotation Highlight { get; private set; }
		public int Id { get; private set; }
	}

	public class HighlighterSelectedEvent
	{
	}

	public class NoteSharingStartedEvent
	{
	}

	public class NoteSharingReadyEvent
	{
	}

	public class NoteSharingFailedEvent
	{
		public NoteSharingFailedEvent(string message)
		{
			Message = message;
		}

		public string Message { get; private set; }
	}

	public class NoteSharingSubscribeSuccessEvent
	{
	}

	public class NoteSharingSubscribeFailedEvent
	{
		public NoteSharingSubscribeFailedEvent(string message)
		{
			Message = message;
		}

		public string Message { get; private set; }
	}

	#endregion

	#region Account and licence

	public class LocationsChangedEvent
	{
	}

	public class CredentialsChangedEvent
	{
	}

	public class LicenseClearedEvent
	{
	}

	public class UserAccessTokenEvent
	{
	}

	public class SignInRequestEvent
	{
		public SignInRequestEvent(bool allowDialog)
		{
			AllowDialog = allowDialog;
		}

		public bool AllowDialog { get; private set; }
	}

	public class SignInCompleteEvent
	{
	}

	public class SignOutEvent
	{
	}

	public class SignOutCompleteEvent
	{
	}

	public class SSOEvent
	{
		public SSOEvent(string payload)
		{
			Payload = payload;
		}

		public string Payload { get; private set; }
	}

	public class RegistrationEvent
	{
		public RegistrationEvent(bool isDone)
		{
			IsDone = isDone;
		}

		public bool IsDone { get; private set; }
	}

	public class RedeemCodeEvent
	{
	}

	public class UpdateLicenseEvent
	{
		public UpdateLicenseEvent(bool fullMetadataImport)
		{
			FullMetadataImport = fullMetadataImport;
		}

		public bool FullMetadataImport { get; private set; }
	}

	/// <summary>Asks for the pick list to be checked before NextEvent (e.g. an UpdateLicenseEvent) is published.</summary>
	public class PickListCheckEvent
	{
		public PickListCheckEvent(object nextEvent)
		{
			NextEvent = nextEvent;
		}

		public object NextEvent { get; private set; }
	}

	#endregion

	public class SectionNavigationEventArgs : System.EventArgs
	{
		public SectionNavigationEventArgs(string previousSectionText, string nextSectionText)
		{
			PreviousSectionText = previousSectionText;
			NextSectionText = nextSectionText;
		}

		public string PreviousSectionText { get; private set; }
		public string NextSectionText { get; private set; }
	}
}
