using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using Autofac.Core;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell;
using Bookshelf.Shell.App;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Monitors;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;
using Xunit;

namespace Bookshelf.Tests
{
    [Collection("Engine")]
    public class StartTests : IDisposable
    {
        // the classes of the start that need WPF (not there under Mono)
        private static readonly string[] cNeedWpf = { "ImageResource", "ViewMonitor", "ColorMonitor" };

        private readonly string fFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        private readonly WViewerPrefs fPrefs;

        public StartTests()
        {
            fPrefs = new WViewerPrefs(Path.Combine(fFolder, "bookshelf.config"));
        }

        public void Dispose()
        {
            IoC.GetInstance = (type, key) => { throw new InvalidOperationException("IoC is not initialized."); };
            Directory.Delete(fFolder, true);
        }

        /// <summary>The bootstrapper's container, with what the engine keeps in this test's folder and the given dialogs.</summary>
        private IContainer Build(IWindowManager dialogs)
        {
            var builder = new ContainerBuilder();
            AppBootstrapper.Register(builder);
            builder.RegisterInstance(fPrefs);
            builder.RegisterInstance(new WAssetManager(fPrefs, Path.Combine(fFolder, "booklist.xml"), new[] { fFolder }));
            builder.RegisterInstance(new WBookshelfServices(fPrefs));
            builder.RegisterInstance(new WMarkerDatabase(fFolder));
            builder.RegisterInstance<ILogEx>(new LogEx(Path.Combine(fFolder, "Bookshelf.log"), LogLevel.Verbose));
            builder.RegisterInstance(dialogs);
            return builder.Build();
        }

        [Fact]
        public void TheBootstrappersContainerMakesShellModulesServicesAndEveryMonitor()
        {
            var module = new ContainerBuilder();
            module.RegisterModule<ShellModule>();
            IEnumerable<Type> moduleServices = Services(module.Build());

            var plain = new ContainerBuilder();
            AppBootstrapper.Register(plain);
            IContainer bootstrapper = plain.Build();
            // this test puts its own in their place
            foreach (Type replaced in new[] { typeof(ILogEx), typeof(IWindowManager), typeof(WViewerPrefs), typeof(WAssetManager), typeof(WBookshelfServices), typeof(WMarkerDatabase) })
            {
                Assert.True(bootstrapper.IsRegistered(replaced), replaced.Name);
            }
            using (IContainer container = Build(new Dialogs(true, true)))
            {
                IoC.GetInstance = (type, key) => container.Resolve(type);
                foreach (Type service in moduleServices.Concat(Monitors(container)).Distinct().Where(t => !cNeedWpf.Contains(t.Name)))
                {
                    Assert.NotNull(container.Resolve(service));
                }
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheStartShowsTheBookshelfAndTheExitCleansEveryMonitorUpInReverseOrder(bool hasToken)
        {
            fPrefs.SetValue("startup.eula_done", true);
            if (hasToken)
            {
                new WBookshelfServices(fPrefs).SetAccessToken("token");
            }
            var started = new List<Type>();
            var cleaned = new List<Type>();
            var events = new Recorder();
            using (IContainer container = Build(new Dialogs(true, true)))
            {
                IoC.GetInstance = (type, key) =>
                {
                    if (!IsMonitor(type))
                    {
                        return container.Resolve(type);
                    }
                    if (type == typeof(NoteSharingMonitor))
                    {
                        // the real one: Shell also asks it to check its timer when the bookshelf is up
                        if (!started.Contains(type))
                        {
                            started.Add(type);
                        }
                        return container.Resolve(type);
                    }
                    started.Add(type);
                    return new Monitor(type, cleaned);
                };
                container.Resolve<IEventAggregator>().Subscribe(events);
                var shell = container.Resolve<Shell.Shell>();

                Assert.True(shell.Start());
                Assert.True(fPrefs.GetBooleanValue("accepted_tou", false));
                Assert.Equal(ViewKind.Bookshelf, events.Of<ShowViewEvent>().Single().ViewKind);

                Assert.Equal(Monitors(container).OrderBy(t => t.Name), started.OrderBy(t => t.Name));
                Assert.Equal(new[] { "CrashReportMonitor", "HttpRequestMonitor", "LocalizeStringMonitor" }, started.Take(3).Select(t => t.Name));
                Assert.Equal(new[] { "ViewMonitor", "CommandLineArgsMonitor" }, started.Skip(started.Count - 2).Select(t => t.Name));

                container.Resolve<IEventAggregator>().Publish(new BookshelfInitializedEvent());
                container.Resolve<IEventAggregator>().Publish(new BookshelfInitializedEvent());
                Assert.False(events.Of<BookshelfVersionCheckEvent>().Single().ShowMessage);
                Assert.Equal(hasToken ? 1 : 0, events.Of<SignInRequestEvent>().Count(e => !e.AllowDialog));

                shell.Exit();
                Assert.Single(events.Of<ShutdownEvent>());
                Assert.Equal(started.Where(t => t != typeof(NoteSharingMonitor)).Reverse(), cleaned);
                Assert.True(new WViewerPrefs(Path.Combine(fFolder, "bookshelf.config")).GetBooleanValue("accepted_tou", false));
            }
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void NothingButAcceptingTheEulaAndTheTermsOfUseLetsTheStartThrough(bool eulaDone, bool acceptTerms)
        {
            fPrefs.SetValue("startup.eula_done", eulaDone);
            var events = new Recorder();
            using (IContainer container = Build(new Dialogs(false, acceptTerms)))
            {
                IoC.GetInstance = (type, key) => IsMonitor(type) ? new Monitor(type, new List<Type>()) : container.Resolve(type);
                container.Resolve<IEventAggregator>().Subscribe(events);
                var shell = container.Resolve<Shell.Shell>();

                Assert.False(shell.Start());
                Assert.Empty(events.Of<ShowViewEvent>());
                Assert.False(fPrefs.GetBooleanValue("accepted_tou", false));
            }
        }

        // by name: under Mono a monitor that holds a WPF type cannot load
        private static bool IsMonitor(Type type)
        {
            return type.Namespace == typeof(IMonitor).Namespace && type.Name.EndsWith("Monitor");
        }

        private static IEnumerable<Type> Services(IContainer container)
        {
            return container.ComponentRegistry.Registrations.SelectMany(r => r.Services).OfType<TypedService>().Select(s => s.ServiceType);
        }

        private static IEnumerable<Type> Monitors(IContainer container)
        {
            return Services(container).Where(IsMonitor);
        }

        private class Monitor : IMonitor
        {
            private readonly Type fType;
            private readonly List<Type> fCleaned;

            public Monitor(Type type, List<Type> cleaned)
            {
                fType = type;
                fCleaned = cleaned;
            }

            public void Cleanup()
            {
                fCleaned.Add(fType);
            }
        }

        /// <summary>Accepts or refuses the EULA and the terms of use.</summary>
        private class Dialogs : IWindowManager
        {
            private readonly bool fAcceptEula;
            private readonly bool fAcceptTerms;

            public Dialogs(bool acceptEula, bool acceptTerms)
            {
                fAcceptEula = acceptEula;
                fAcceptTerms = acceptTerms;
            }

            public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
            {
                var eula = rootModel as EulaViewModel;
                if (eula != null && fAcceptEula)
                {
                    eula.AcceptEula();
                }
                var terms = rootModel as TermsOfUseViewModel;
                if (terms != null && fAcceptTerms)
                {
                    terms.Accept();
                }
                else if (terms != null)
                {
                    terms.Quit();
                }
                return null;
            }

            public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
            {
            }
        }

        private class Recorder : IHandle<object>
        {
            private readonly List<object> fMessages = new List<object>();

            public void Handle(object message)
            {
                fMessages.Add(message);
            }

            public IEnumerable<T> Of<T>()
            {
                return fMessages.OfType<T>();
            }
        }
    }
}
