using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Tasks;
using Caliburn.Micro;
using Xunit;

namespace Bookshelf.Tests
{
    public class ShellTests : IDisposable
    {
        private readonly string fFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(fFolder, true);
        }

        [Fact]
        public void ResourcesAnswerNullForAnUnknownKeyAndFallBackToTheServicesOwnErrorText()
        {
            var res = new ShellResources(new Log());

            Assert.Equal("OK", res.GetString("OK"));
            Assert.Null(res.GetString("NoSuchText"));
            Assert.Equal("code 999 from the server", res.GetServiceError("999", "code 999 from the server"));
            Assert.Equal(Shell.Properties.Resources.ServiceError476, res.GetServiceError("476", "from the server"));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, res.GetImageData("AppIcon48.png").Take(4));
        }

        [Fact]
        public void CopyQueueCopiesABookIntoTheContentFolderWithProgressAndRaisesItsInstall()
        {
            string source = Path.Combine(fFolder, "disc", "9780000000001.vbk");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            var book = new byte[300 * 1024];
            new Random(7).NextBytes(book);
            File.WriteAllBytes(source, book);
            string dest = Path.Combine(fFolder, "content", "9780000000001.vbk");

            var events = new EventAggregator();
            var copies = new CopyFileController(new Log(), events);
            var listener = new CopyListener();
            events.Subscribe(listener);
            var installed = new List<string>();
            copies.AssetInstallFinished += (sender, e) => installed.Add(e.AssetURL);

            copies.CopyFile("vbk:9780000000001", source, dest);

            Assert.True(listener.Ended.WaitOne(10000));
            Assert.Equal(book, File.ReadAllBytes(dest));
            Assert.False(File.Exists(dest + ".tmp"));
            Assert.Equal(new[] { "vbk:9780000000001" }, installed);
            Assert.Contains(CopyFileState.Success, listener.States);
            Assert.True(copies.IsCompleted("vbk:9780000000001"));
            // progress comes on the worker's context (the thread pool here), so it may trail the end
            Assert.True(SpinWait.SpinUntil(() => listener.Reached(1f), 5000));
            Assert.True(listener.Progress.Count > 2);
        }

        private class CopyListener : IHandle<CopyFileEvent>, IHandle<CopyFileProgressEvent>
        {
            public readonly ManualResetEvent Ended = new ManualResetEvent(false);
            public readonly List<CopyFileState> States = new List<CopyFileState>();
            public readonly List<float> Progress = new List<float>();

            public void Handle(CopyFileEvent message)
            {
                lock (States)
                {
                    States.Add(message.CopyState);
                }
                if (message.CopyState == CopyFileState.Ended)
                {
                    Ended.Set();
                }
            }

            public bool Reached(float progress)
            {
                lock (Progress)
                {
                    return Progress.Contains(progress);
                }
            }

            public void Handle(CopyFileProgressEvent message)
            {
                lock (Progress)
                {
                    Progress.Add(message.Progress);
                }
            }
        }

        private class Log : ILogEx
        {
            public LogLevel Level { get; set; }
            public void Any(string format, params object[] args) { }
            public void Error(string format, params object[] args) { }
            public void Light(string format, params object[] args) { }
            public void General(string format, params object[] args) { }
            public void Verbose(string format, params object[] args) { }
            public void Info(string format, params object[] args) { }
            public void Warn(string format, params object[] args) { }
            public void Error(Exception exception) { }
        }
    }
}
