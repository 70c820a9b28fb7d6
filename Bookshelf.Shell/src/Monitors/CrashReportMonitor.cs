/*
 * Turns exceptions into a crash message for the user and offers to send stored HockeyApp crash
 * reports whenever the shell announces changed locations. HandleError flattens an exception and up
 * to ten levels of inner exceptions into one trace. ExitOnError logs that trace, drops known noisy
 * failures through FilterOnError, and formats the resource message. The constructor routes the
 * SDK's own logging into the shell log through HockeyLog and subscribes to the event aggregator,
 * so Handle(LocationsChangedEvent) runs CheckForErrorReport, which shows a dialog on the UI
 * dispatcher. The user's choice either posts the crashes and a comment through DoPostCrashReport
 * and PostCompleted, or deletes them; the two share the last post result through fields.
 */
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;
using HockeyApp;
using HockeyApp.Internal;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Bookshelf.Shell.Monitors
{
    /// <summary>
    /// Adapter that forwards the SDK's Error, Info and Warn calls to whatever ILogEx the IoC
    /// container returns when the adapter is constructed.
    /// </summary>
    public class HockeyLog : HockeyApp.ILog
    {
        private readonly ILogEx fLog;

        public HockeyLog()
        {
            fLog = IoC.Get<ILogEx>();
        }

        public void Error(Exception exception)
        {
            fLog.Error(exception);
        }

        public void Info(string format, params object[] args)
        {
            fLog.Info(format, args);
        }

        public void Warn(string format, params object[] args)
        {
            fLog.Warn(format, args);
        }
    }

    public class CrashReportMonitor : IMonitor,
        IHandle<LocationsChangedEvent>
    {
        #region Private Members

        private readonly WViewerPrefs       fPrefs;
        private readonly ILogEx             fLog;
        private readonly IBrand             fBrand;
        private readonly IEventAggregator   fEventAggregator;
        /// <summary>
        /// Result of the most recent send attempt. DoPostCrashReport sets it, and PostCompleted
        /// reads it to choose between deleting the crashes and asking the user.
        /// </summary>
        private bool                        fLastPostReportSuccessful;
        /// <summary>
        /// Assigned only when a send throws. After a send that returns false without throwing, it
        /// still holds the text of an earlier failure, or null if there was none.
        /// </summary>
        private string                      fLastPostReportMessage;
        /// <summary>
        /// Null when HockeyClient.Current does not implement the internal interface. Every use
        /// checks for null, so in that case sending and deleting are skipped.
        /// </summary>
        private IHockeyClientInternal       fHockeyClient;
        /// <summary>
        /// Created on the first post and then reused, so later comments go to the same feedback
        /// thread.
        /// </summary>
        private IFeedbackThread             fFeedbackThread;

        #endregion /// Private Members

        #region Private Delegates

        private delegate void PostCrashReportDelegate(string inUserComment);

        #endregion /// Private Delegates

        #region Constructor

        public CrashReportMonitor(ILogEx log, IBrand brand, IEventAggregator eventAggregator, WViewerPrefs prefs)
        {
            fLog = log;
            fBrand = brand;
            fEventAggregator = eventAggregator;
            fPrefs = prefs;

            // Every SDK log request gets a new HockeyLog, which sends SDK output into the shell's
            // ILogEx.
            HockeyLogManager.GetLog = GetLogger;
            HockeyClient.Current.Configure(fBrand.HockeyAppId);
            // The 'as' cast gives null instead of throwing, which is why later code checks
            // fHockeyClient. The direct cast on the next line has no such fallback and throws if
            // Current is another type.
            fHockeyClient = HockeyClient.Current as IHockeyClientInternal;
            ((HockeyClient)HockeyClient.Current).OnHockeySDKInternalException += OnUnhandledException;

            // The subscription registers this monitor for LocationsChangedEvent, which is the only
            // trigger in this class for checking pending crash reports.
            fEventAggregator.Subscribe(this);
        }

        #endregion

        #region  Public Methods

        /// <summary>
        /// Returns the formatted crash text, or an empty string when the error is filtered or
        /// formatting fails. Example: an SEHException with ErrorCode -2147467259 starts its trace
        /// with 'Error Code: 0x80004005', followed by its stack trace and any inner exceptions.
        /// </summary>
        public string HandleError(Exception e)
        {
            string errorMessage = string.Empty;
            try
            {
                if(e != null)
                {
                    StringBuilder builder = new StringBuilder();
                    SEHException se = e as SEHException;
                    if (se != null)
                    {
                        builder.Append("Error Code: 0x");
                        // ToString("X") prints a negative error code as its 32-bit
                        // two's-complement pattern, not with a minus sign.
                        builder.Append(se.ErrorCode.ToString("X"));
                        builder.Append("\n");
                    }
                    builder.Append(e.StackTrace);
                    AddInnerExceptions(builder, e, 0);

                    // The headline is 'Type: Message', for example
                    // 'System.InvalidOperationException: Sequence contains no elements'.
                    // FilterOnError matches against this text, so changing its shape changes which
                    // errors are filtered.
                    errorMessage = ExitOnError(string.Format("{0}: {1}", e.GetType(), e.Message), builder.ToString());
                }
                else
                {
                    // A null exception still produces the generic crash text, built from
                    // placeholder message and trace.
                    errorMessage = ExitOnError(string.Empty, string.Empty);
                }
            }
            catch (System.Exception)
            {
                // Any failure while reading the exception falls back to the placeholder message,
                // so the error handler does not itself throw.
                errorMessage = ExitOnError(string.Empty, string.Empty);
            }

            return errorMessage;
        }

        /// <summary>
        /// Walks the InnerException chain recursively and appends each level's type, message and
        /// stack trace. The depth guard stops after ten inner levels: a chain of 15 nested
        /// exceptions contributes only the first 10.
        /// </summary>
        private static void AddInnerExceptions(StringBuilder sb, Exception e, int depth)
        {
            if(e.InnerException != null && depth < 10)
            {
                sb.Append("\n\n");
                sb.Append("Inner Exception encountered.\n");
                sb.Append(e.InnerException.GetType());
                sb.Append(": ");
                sb.Append(e.InnerException.Message);
                sb.Append("\n");
                sb.Append(e.InnerException.StackTrace);
                ++depth;
                AddInnerExceptions(sb, e.InnerException, depth);
            }
        }

        /// <summary>
        /// errorMsg is assigned only after the filter check, so the method returns an empty string
        /// for filtered errors and when formatting throws.
        /// </summary>
        private string ExitOnError(string msg, string trace)
        {
            string errorMsg = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(msg))
                {
                    msg = "Error message unknown";
                }
                if (string.IsNullOrWhiteSpace(trace))
                {
                    trace = "Stack trace missing";
                }
                // Logged before filtering, so filtered errors still leave a record in the log.
                fLog.Error("{0}\n{1}", msg, trace);

                if (FilterOnError(msg, trace))
                {
                    fLog.Error("    ----> Potential crash error filtered.");
                    
                    return errorMsg;
                }

                // Brand name, a fixed version string, message and trace are passed as format
                // arguments 0 to 3. A FormatException from a mismatched resource string is caught
                // below and logged.
                errorMsg = string.Format
                            (Properties.Resources.AppCrashMessage, 
                            fBrand.BrandName, 
                            "7.6.5",
                            msg, 
                            trace) ;
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
            }
            return errorMsg;
        }

        /// <summary>
        /// Returns true for known failures from WPF automation peers, network availability checks
        /// and printing, which are logged but not shown as crashes. Matching is a case-sensitive
        /// substring search on the headline and the trace. Null inputs are never filtered.
        /// </summary>
        private static bool FilterOnError(string msg, string trace)
        {
            if (trace == null || msg == null)
            {
                return false;
            }

            // Missing resource keys are filtered only for the two DynamicMenu styles; any other
            // missing key still produces a crash message.
            if (msg.Contains("ResourceReferenceKeyNotFoundException"))
            {
                if(msg.Contains("DynamicMenuDataItemStyle") ||
                    msg.Contains("DynamicMenuSeparatorItemStyle"))
                {
                    return true;
                }
            }
            if(msg.Contains("ArgumentNullException") && trace.Contains("AutomationInteropProvider"))
            {
                return true;
            }
            if (trace.Contains("UIElement.CreateAutomationPeer"))
            {
                return true;
            }
            if (trace.Contains("NetworkInterface.InternalGetIsNetworkAvailable"))
            {
                return true;
            }
            if (trace.Contains("PrinterSettings.FastDeviceCapabilities"))
            {
                return true;
            }
            // Comes from Awesomium at print time
            // Printing the TOU page, the args.Job was null.
            if (trace.Contains("StandardPrintController.OnEndPage") && msg.Contains("file waiting to be printed"))
            {
                return true;
            }
            return false;
        }

        #endregion /// Public Methods

        #region Event Handlers

        /// <summary>
        /// Exceptions that the SDK raises internally are only logged and never turned into a crash
        /// dialog.
        /// </summary>
        private void OnUnhandledException(object sender, InternalUnhandledExceptionEventArgs args)
        {
            fLog.Error(args.Exception);
        }

        /// <summary>
        /// Factory installed into HockeyLogManager. The type argument is ignored, so every
        /// requester gets a new adapter.
        /// </summary>
        private HockeyApp.ILog GetLogger(System.Type t)
        {
            return new HockeyLog();
        }

        /// <summary>
        /// async void, so its own try block catches faults, including those after the await. It
        /// prompts only when the machine has a network address and stored crashes exist. ShowDialog
        /// blocks the dispatched lambda until the dialog closes, and then PostReport decides
        /// between sending and deleting.
        /// </summary>
        private async void CheckForErrorReport()
        {
            try
            {
                CrashReportViewModel vm = IoC.Get<CrashReportViewModel>();
                if (vm != null && SystemProfile.HasNetworkIP)
                {
                    if(await vm.HasCrashes())
                    {
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async() =>
                        {
                            IoC.Get<IWindowManager>().ShowDialog(vm);

                            if (vm.PostReport)
                            {
                                DoPostCrashReport(vm.UserMessage);
                            }
                            else
                            {
                                try
                                {
                                    if (fHockeyClient != null)
                                    {
                                        // Declining deletes all stored crashes, so they are not
                                        // offered again on the next locations change.
                                        await fHockeyClient.DeleteAllCrashesAsync();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The outer try does not cover this lambda, which runs later
                                    // on the dispatcher, so it needs its own handler.
                                    fLog.Error(ex);
                                }
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
            }
        }

        #region Wait to Post

        /// <summary>
        /// Sends the stored crashes, then posts the user's comment to a feedback thread. The
        /// boolean from SendCrashesAsync becomes the success flag; any exception marks failure and
        /// stores its text. PostCompleted runs afterwards in every case.
        /// </summary>
        private async void DoPostCrashReport(string inUserComment)
        {
            try
            {
                if (fHockeyClient != null)
                {
                    fLastPostReportSuccessful = await HockeyClient.Current.SendCrashesAsync(true);
                    if(fFeedbackThread == null)
                    { fFeedbackThread = fHockeyClient.CreateFeedbackThread(); }
                    await fFeedbackThread.PostFeedbackMessageAsync(inUserComment);
                }
            }
            catch (Exception ex)
            {
                fLastPostReportSuccessful = false;
                fLastPostReportMessage = ex.ToString();
            }

            // Both outcomes are written at error level, so the result of the send shows up next to
            // the crash that caused it.
            if (fLastPostReportSuccessful)
            {
                fLog.Error("Successfully sent crash report.");
            }
            else
            {
                fLog.Error(string.Format("Crash report transmission unsuccessful: {0}.",
                    fLastPostReportMessage));
            }

            PostCompleted();
        }

        /// <summary>
        /// On success, deletes the crashes that were sent. On failure, asks the user in a Yes/No
        /// box and deletes only on No, so Yes keeps the reports for the next check.
        /// </summary>
        private void PostCompleted()
        {
            fLog.Light(fLastPostReportMessage);
            if (fLastPostReportSuccessful == true)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        if (fHockeyClient != null)
                        {
                            fHockeyClient.DeleteAllCrashesAsync();
                        }
                    }
                    catch(Exception ex)
                    {
                        fLog.Error(ex);
                    }
                }));
            }
            else
            {
                string postFailed = string.Format
                    (Properties.Resources.CrashReportSendFailed, fBrand.BrandName);

                // MessageBox is shown through the dispatcher because DoPostCrashReport may resume
                // on a thread other than the UI thread.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (MessageBox.Show(postFailed, Properties.Resources.CrashReportFailedTitle,
                        MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                    {
                        try
                        {
                            if(fHockeyClient != null)
                            {
                                fHockeyClient.DeleteAllCrashesAsync();
                            }
                        }
                        catch (Exception ex)
                        {
                            fLog.Error(ex);
                        }
                    }
                }));
            }
        }

        #endregion

        #region IHandle<LocationsChangedEvent> Methods

        /// <summary>
        /// Every locations change runs the crash check again. CheckForErrorReport is async void, so
        /// this returns before the check finishes.
        /// </summary>
        public void Handle(LocationsChangedEvent message)
        {
            CheckForErrorReport();
        }

        #endregion /// IHandle<LocationsChangedEvent> Methods

        #endregion /// Event Handlers

        #region IMonitor Methods

        /// <summary>
        /// No unsubscribe happens here, so the monitor keeps receiving LocationsChangedEvent.
        /// </summary>
        public void Cleanup()
        {
        }

        #endregion /// IMonitor Methods
    }
}
