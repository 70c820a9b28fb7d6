// Stand-in for HockeySDK.WPF 2.2 (HockeyApp): the members this product calls.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HockeyApp.Internal;

namespace HockeyApp
{
    public interface ILog
    {
        void Info(string format, params object[] args);
        void Warn(string format, params object[] args);
        void Error(Exception exception);
    }

    public interface IHockeyClient
    {
        void Configure(string appId);
    }

    public static class HockeyLogManager
    {
        /// <summary>Gives the client its log for a type; the client writes its own failures there.</summary>
        public static Func<Type, ILog> GetLog { get; set; }
    }

    public interface IFeedbackThread
    {
        Task PostFeedbackMessageAsync(string message);
    }

    public class InternalUnhandledExceptionEventArgs : EventArgs
    {
        public InternalUnhandledExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    /// <summary>
    /// The crash-report client. Crashes (unhandled exceptions of this process) are kept as files in a folder of the
    /// user's local application data; the client answers from that folder. Sending moves the reports into its "sent"
    /// folder, feedback goes into its "feedback" folder.
    /// </summary>
    public class HockeyClient : IHockeyClientInternal
    {
        private static readonly HockeyClient fCurrent = new HockeyClient();
        private string fFolder;

        private HockeyClient()
        {
            Configure(AppDomain.CurrentDomain.FriendlyName);
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => SaveCrash(e.ExceptionObject as Exception);
        }

        /// <summary>Raised when the client's own work fails (a crash report it could not keep).</summary>
        public event EventHandler<InternalUnhandledExceptionEventArgs> OnHockeySDKInternalException;

        /// <summary>The reports are kept per application id.</summary>
        public void Configure(string appId)
        {
            fFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HockeyApp", appId ?? string.Empty);
        }

        public static IHockeyClient Current
        {
            get { return fCurrent; }
        }

        internal string Folder(string name)
        {
            string folder = Path.Combine(fFolder, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal string[] CrashFiles()
        {
            return Directory.GetFiles(Folder("crashes"), "*.log");
        }

        public Task<bool> AnyCrashesAvailableAsync()
        {
            return Task.Run(() => CrashFiles().Any());
        }

        public Task DeleteAllCrashesAsync()
        {
            return Task.Run(() =>
            {
                foreach (string file in CrashFiles())
                {
                    File.Delete(file);
                }
            });
        }

        private void SaveCrash(Exception exception)
        {
            if (exception == null)
            {
                return;
            }
            try
            {
                string file = Path.Combine(Folder("crashes"), DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + ".log");
                File.WriteAllText(file, exception.ToString());
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Func<Type, ILog> getLog = HockeyLogManager.GetLog;
                if (getLog != null)
                {
                    getLog(typeof(HockeyClient)).Error(e);
                }
                OnHockeySDKInternalException?.Invoke(this, new InternalUnhandledExceptionEventArgs(e));
            }
        }
    }

    public static class HockeyClientWPFExtensions
    {
        /// <summary>Moves the kept crash reports into the "sent" folder; true when there were any.</summary>
        public static Task<bool> SendCrashesAsync(this IHockeyClient client, bool sendAutomatically = false)
        {
            var hockey = (HockeyClient)client;
            return Task.Run(() =>
            {
                string[] files = hockey.CrashFiles();
                string sent = hockey.Folder("sent");
                foreach (string file in files)
                {
                    File.Move(file, Path.Combine(sent, Path.GetFileName(file)));
                }
                return files.Length > 0;
            });
        }

        public static IFeedbackThread CreateFeedbackThread(this IHockeyClient client)
        {
            return new FeedbackThread(((HockeyClient)client).Folder("feedback"));
        }

        private class FeedbackThread : IFeedbackThread
        {
            private readonly string fFolder;

            public FeedbackThread(string folder)
            {
                fFolder = folder;
            }

            public Task PostFeedbackMessageAsync(string message)
            {
                string file = Path.Combine(fFolder, DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + ".txt");
                return Task.Run(() => File.WriteAllText(file, message ?? string.Empty));
            }
        }
    }
}

namespace HockeyApp.Internal
{
    public interface IHockeyClientInternal : IHockeyClient
    {
        Task DeleteAllCrashesAsync();
        Task<bool> AnyCrashesAvailableAsync();
    }
}
