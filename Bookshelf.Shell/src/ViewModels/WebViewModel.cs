  /*
   * Describes one embedded web page: its start address, its content type (text/html unless one is
   * given), whether a back button is offered, and whether the address must first be resolved
   * through a redirect request. The constructors differ only in which of these values they set,
   * and the ones without services always leave RequiresRedirect false. GetRedirectUrl wraps the
   * services' callback-based redirect in a Task that completes with the resolved address.
   */
  using System.Threading.Tasks;
  using Bookshelf.Base;
  using Caliburn.Micro;
  
  namespace Bookshelf.Shell.ViewModels
  {
    public class WebViewModel : PropertyChangedBase
    {

      public WebViewModel(string inStartUrl)
      {
        fServices = null;
        SupportBackButton = false;
        RequiresRedirect = false;
        ContentType = "text/html";
        StartUrl = inStartUrl;
      }

      public WebViewModel(string inStartUrl, string inContentType)
      {
        fServices = null;
        SupportBackButton = false;
        RequiresRedirect = false;
        ContentType = inContentType;
        StartUrl = inStartUrl;
      }

      public WebViewModel(WBookshelfServices inServices, string inStartUrl, bool inRequiresRedirect)
      {
        fServices = inServices;
        RequiresRedirect = inRequiresRedirect;
        SupportBackButton = false;
        ContentType = "text/html";
        StartUrl = inStartUrl;
      }

      public WebViewModel(WBookshelfServices inServices, string inStartUrl, bool inRequiresRedirect, string inContentType)
      {
        fServices = inServices;
        RequiresRedirect = inRequiresRedirect;
        SupportBackButton = false;
        ContentType = inContentType;
        StartUrl = inStartUrl;
        ContentType = inContentType;
      }

      public WebViewModel(WBookshelfServices inServices, string inStartUrl, bool inRequiresRedirect, bool inSupportBackButton)
      {
        fServices = inServices;
        SupportBackButton = inSupportBackButton;
        RequiresRedirect = inRequiresRedirect;
        StartUrl = inStartUrl;
        ContentType = "text/html";
      }

      public WebViewModel(WBookshelfServices inServices, string inStartUrl, bool inRequiresRedirect, bool inSupportBackButton, string inContentType)
      {
        fServices = inServices;
        SupportBackButton = inSupportBackButton;
        RequiresRedirect = inRequiresRedirect;
        StartUrl = inStartUrl;
        ContentType = inContentType;
      }
      public string StartUrl
      {
          get { return fStartUrl; }
          private set { fStartUrl = value; }
      }

      public bool SupportBackButton
      {
        get { return fSupportBackButton; }
        private set { fSupportBackButton = value; }
      }

      /// <summary>
      /// Indicates whether it's necessary to first request this URL before it can be displayed.
      /// </summary>
      public bool RequiresRedirect
      {
        get { return fRequiresRedirect; }
        private set { fRequiresRedirect = value; }
      }

      public string ContentType
      {
        get { return fContentType; }
        private set { fContentType = value; }
      }

      public Task<string> GetRedirectUrl()
      {
        // Returns null rather than a completed task when no redirect is needed or no services were
        // given, so callers must check for null before awaiting.
        if (!RequiresRedirect || fServices == null)
        {
          return null;
        }
        var tcs = new TaskCompletionSource<string>();
        // The error code and message are ignored, and the task completes with whatever URL the
        // event reports; TrySetResult keeps any later raising of the event from throwing on the
        // already completed task.
        fServices.RedirectComplete += (redirectUrl, inErrorCode, inErrorMessage) =>
        {
          tcs.TrySetResult(redirectUrl);
        };
        // The handler is attached before the request starts, so a completion raised during
        // RedirectAsync itself is not missed.
        fServices.RedirectAsync(StartUrl);
        return tcs.Task;
      }

      #region Data
      private string fStartUrl;
      private bool fSupportBackButton;
      private bool fRequiresRedirect;
      private string fContentType;
      private WBookshelfServices fServices;
      #endregion
    }
  }
