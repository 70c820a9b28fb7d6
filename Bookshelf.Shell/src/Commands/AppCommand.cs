/*
 * Defines the application's shared menu and keyboard commands as static ICommand fields, so views
 * and XAML can all bind to one instance of each. A static constructor builds them on first use of
 * the class: most are WPF RoutedUICommands with localized menu text, a fixed Name and optional key
 * gestures, so they do nothing by themselves and run only where an element on the routed path has
 * a CommandBinding for them. Outside design mode, About and My Account get their text from
 * services resolved through Caliburn.Micro's IoC, and RedeemCode and UpdateLicense are resolved
 * command objects rather than routed commands. IsInDesignMode, cached after its first read, picks
 * between the two branches.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Properties;
using Caliburn.Micro;

namespace Bookshelf.Shell.Commands {
    public static class AppCommand {
        /// <summary>
        /// Null until IsInDesignMode is first read; after that it holds the answer for the rest of
        /// the process, so the metadata and process-name checks run once.
        /// </summary>
        private static bool? isInDesignMode;

        /// <summary>
        /// About, ShowMyAccount, UpdateLicense and RedeemCode are assigned last in the static
        /// constructor, in a branch chosen by IsInDesignMode; every other field is an unconditional
        /// RoutedUICommand.
        /// </summary>
        public static readonly ICommand About;
        public static readonly ICommand ShowMyAccount;
        public static readonly ICommand UpdateLicense;
        public static readonly ICommand RedeemCode;
        public static readonly ICommand SignOut;
        public static readonly ICommand Exit;
        public static readonly ICommand Search;
        public static readonly ICommand Close;
        public static readonly ICommand AdvancedSearch;
        public static readonly ICommand BackupNotes;
        public static readonly ICommand RestoreNotes;
        public static readonly ICommand Subscribe;
        public static readonly ICommand ShowPreferences;
        public static readonly ICommand ShowActivityList;
        public static readonly ICommand ShowTrace;
        public static readonly ICommand ShowDebugOptions;
        public static readonly ICommand ToggleFullScreen;
        public static readonly ICommand ShowSendFeedback;
        public static readonly ICommand CheckForSoftwareUpdates;
        public static readonly ICommand PageSetup;
        public static readonly ICommand CopyNotes;
        public static readonly ICommand ViewToolbar;
        public static readonly ICommand ShowOutline;
        public static readonly ICommand ShowPageNumbers;
        public static readonly ICommand GoToOutline;
        public static readonly ICommand GoToPage;
        public static readonly ICommand GoBack;
        public static readonly ICommand GoForward;
        public static readonly ICommand JumpBack;
        public static readonly ICommand PreviousSection;
        public static readonly ICommand NextSection;
        public static readonly ICommand MakeHighlight;
        public static readonly ICommand MakeNote;
        public static readonly ICommand FastHighlight;
        public static readonly ICommand ShowNotes;
        public static readonly ICommand ActualSize;
        public static readonly ICommand PlayPauseSpeaking;
        public static readonly ICommand StopSpeaking;
        public static readonly ICommand ShowKeywords;
        public static readonly ICommand ShowTableOfContents;
        public static readonly ICommand LargerFont;
        public static readonly ICommand SmallerFont;
        public static readonly ICommand ZoomIn;
        public static readonly ICommand ZoomOut;
        public static readonly ICommand ZoomToFit;

        public static readonly ICommand MakeBookmark;

        public static readonly ICommand ShowBookshelf;

        /// <summary>
        /// Runs once, on the first access to any AppCommand member. Because the non-design branch
        /// calls IoC.Get, that first access has to come after the Caliburn.Micro container is
        /// configured; an exception thrown here becomes a TypeInitializationException and leaves
        /// the type unusable for the rest of the process.
        /// </summary>
        static AppCommand() {

            // Each RoutedUICommand takes the menu text, a Name string, and typeof(AppCommand) as
            // owner type; commands built without a gesture collection have no shortcut of their
            // own.
            SignOut = new RoutedUICommand(Resources.SignOutMenu, "SignOutCommand", typeof (AppCommand));

            // A routed command's InputGestures take effect only where WPF finds a CommandBinding
            // for that command while routing the key press, so Ctrl+Q does nothing in a window
            // that does not bind Exit.
            Exit = new RoutedUICommand(Resources.ExitMenu, "ExitCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.Q, ModifierKeys.Control),
                                    });

            Search = new RoutedUICommand(Resources.SearchMenu, "SearchCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.F, ModifierKeys.Control),
                                    });

            Close = new RoutedUICommand(Resources.CloseWindowMenu, "CloseCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.W, ModifierKeys.Control),
                                    });

            // KeyGesture compares modifiers for equality, not inclusion, so Ctrl+Shift+F reaches
            // AdvancedSearch and not Search, whose gesture is plain Ctrl+F.
            AdvancedSearch = new RoutedUICommand(Resources.AdvancedSearchMenu, "AdvancedSearchCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.F, ModifierKeys.Control | ModifierKeys.Shift),
                                    });

            BackupNotes = new RoutedUICommand(Resources.BackupNotesMenu, "BackupNotesCommand", typeof(AppCommand));

            RestoreNotes = new RoutedUICommand(Resources.RestoreNotesMenu, "RestoreNotesCommand", typeof(AppCommand));

            Subscribe = new RoutedUICommand(Resources.SubscribeMenu, "SubscribeCommand", typeof(AppCommand));

            ShowPreferences = new RoutedUICommand(Resources.PreferencesMenu, "ShowPreferencesCommand", typeof(AppCommand));

            ShowActivityList = new RoutedUICommand(Resources.ViewActivityMenu, "ShowActivityListCommand", typeof(AppCommand));

            ShowTrace = new RoutedUICommand(Resources.ViewTraceMenu, "ShowTraceCommand", typeof(AppCommand));

            ShowDebugOptions = new RoutedUICommand(Resources.ViewDebugOptionsMenu, "ShowDebugOptionsCommand", typeof(AppCommand));

            // KeyGesture allows a key without modifiers only for keys such as the function keys;
            // F11 qualifies, while a bare letter key would make this constructor throw
            // NotSupportedException during type initialization.
            ToggleFullScreen = new RoutedUICommand(Resources.FullScreenMenu, "ToggleFullScreenCommand", typeof(AppCommand), new InputGestureCollection {
                                                new KeyGesture(Key.F11)
                                                }                                          
                );

            ShowSendFeedback = new RoutedUICommand(Resources.SendFeedbackMenu, "ShowSendFeedbackCommand", typeof(AppCommand));

            CheckForSoftwareUpdates = new RoutedUICommand(Resources.CheckForSoftwareUpdatesMenu, "CheckForSoftwareUpdatesCommand", typeof(AppCommand));

            PageSetup = new RoutedUICommand(Resources.PageSetupMenu, "PageSetupCommand", typeof(AppCommand));

            CopyNotes = new RoutedUICommand(Resources.CopySelectedNotesMenu, "CopyNotesCommand", typeof(AppCommand));

            ViewToolbar = new RoutedUICommand(Resources.ViewToolbarMenu, "ViewToolbarCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.T, ModifierKeys.Control),
                                    });
            // Ctrl+K here and Ctrl+Shift+K for ShowPageNumbers are told apart by the exact
            // modifier match.
            ShowOutline = new RoutedUICommand(Resources.ShowOutlineMenu, "ShowOutlineCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.K, ModifierKeys.Control),
                                    }
                );

            ShowPageNumbers = new RoutedUICommand(Resources.ShowPageNumbersMenu, "ShowPageNumbersCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.K, ModifierKeys.Control|ModifierKeys.Shift),
                                    });
            // GoToOutline and GoToPage use Alt+Shift, which keeps them apart from the Ctrl+K pair
            // above.
            GoToOutline = new RoutedUICommand(Resources.GoToOutlineMenu, "GoToOutlineCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.O, ModifierKeys.Alt|ModifierKeys.Shift),
                                    });

            GoToPage = new RoutedUICommand(Resources.GoToPageMenu, "GoToPageCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.P, ModifierKeys.Alt|ModifierKeys.Shift),
                                    });

            // Alt+Left and Alt+Right below pair up as the back and forward gestures.
            GoBack = new RoutedUICommand(Resources.GoBackMenu, "GoBackCommand", typeof(AppCommand),
                                new InputGestureCollection
                                        {
                                            new KeyGesture(Key.Left, ModifierKeys.Alt), 
                                        }
                );


            GoForward = new RoutedUICommand(Resources.GoForwardMenu, "GoForwardCommand", typeof(AppCommand),
                                new InputGestureCollection
                                        {
                                            new KeyGesture(Key.Right, ModifierKeys.Alt), 
                                        }
                );

            JumpBack = new RoutedUICommand(Resources.JumpBackMenu, "JumpBackCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.J, ModifierKeys.Control),
                                    }
                );

            // Without a display string, WPF builds the shortcut text shown in the menu from the
            // key and modifiers; NextSection below passes Resources.CtrlPageDn as its third
            // argument to control that text.
            PreviousSection = new RoutedUICommand(Resources.PreviousChapterMenu, "PreviousSectionCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.PageUp, ModifierKeys.Control),
                                    }
                );

            NextSection = new RoutedUICommand(Resources.NextChapterMenu, "NextSectionCommand", typeof(AppCommand),
                                new InputGestureCollection
                                        {
                                            new KeyGesture(Key.PageDown, ModifierKeys.Control, Resources.CtrlPageDn), 
                                        }
                );


            MakeHighlight = new RoutedUICommand(Resources.MakeHighlightMenu, "MakeHighlightCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.D, ModifierKeys.Control),
                                    }
                );

            // The menu text comes from MakeHighlightWithNoteMenu, while the command's Name is
            // MakeNoteCommand.
            MakeNote = new RoutedUICommand(Resources.MakeHighlightWithNoteMenu, "MakeNoteCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.N, ModifierKeys.Control),
                                    }
                );

            FastHighlight = new RoutedUICommand(Resources.FastHighlightsMenu, "FastHighlightCommand", typeof(AppCommand));

            ShowNotes = new RoutedUICommand(Resources.NotesMenu, "ShowNotesCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.U, ModifierKeys.Control),
                                    });

            ActualSize = new RoutedUICommand(Resources.ActualSize, "ActualSizeCommand", typeof(AppCommand));

            // Play/pause uses Ctrl+Shift+S and StopSpeaking adds Alt to the same key; the exact
            // modifier match keeps the two apart.
            PlayPauseSpeaking = new RoutedUICommand(Resources.StartSpeakTextMenu, "PlayPauseSpeakingCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.S, ModifierKeys.Control|ModifierKeys.Shift ),
                                    });
            StopSpeaking = new RoutedUICommand(Resources.StopSpeakTextMenu, "StopSpeakingCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.S, ModifierKeys.Alt|ModifierKeys.Control|ModifierKeys.Shift ),
                                    });

            // The Name given here is ShowKeyTermsCommand, not ShowKeywordsCommand, so any code
            // that looks commands up by Name has to use that string.
            ShowKeywords = new RoutedUICommand(Resources.KeywordsMenu, "ShowKeyTermsCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.I, ModifierKeys.Control),
                                    });
            ShowTableOfContents = new RoutedUICommand(Resources.ContentsMenu, "ShowTableOfContentsCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.Y, ModifierKeys.Control),
                                    });

            // LargerFont and ZoomIn share the Ctrl+OemPlus gesture, and SmallerFont and ZoomOut
            // share Ctrl+OemMinus. A key press goes to whichever of the pair has a CommandBinding
            // that WPF meets first on the routed path, so a view should bind only one command of
            // each pair.
            LargerFont = new RoutedUICommand(Resources.FontLargerMenu, "LargerFontCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.OemPlus, ModifierKeys.Control, "Ctrl + (+)"),
                                    });

            SmallerFont = new RoutedUICommand(Resources.FontSmallerMenu, "SmallerFontCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.OemMinus, ModifierKeys.Control, "Ctrl + (-)" ),
                                    });


            ZoomIn = new RoutedUICommand(Resources.ZoomInMenu, "ZoomInCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.OemPlus, ModifierKeys.Control, "Ctrl + (+)"),
                                    });

            ZoomOut = new RoutedUICommand(Resources.ZoomOutMenu, "ZoomOutCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.OemMinus, ModifierKeys.Control, "Ctrl + (-)" ),
                                    });

            // An empty InputGestureCollection has the same effect as passing none: ZoomToFit and
            // MakeBookmark have no shortcut and are reached only through menus or buttons.
            ZoomToFit = new RoutedUICommand(Resources.ZoomToFitMenu, "ZoomToFitCommand", typeof(AppCommand),
                                new InputGestureCollection());


            MakeBookmark = new RoutedUICommand(Resources.MakeBookmark, "MakeBookmarkCommand", typeof(AppCommand), new InputGestureCollection());

            ShowBookshelf = new RoutedUICommand(Resources.ShowBookshelfMenu, "ShowBookshelfCommand", typeof(AppCommand),
                                new InputGestureCollection
                                    {
                                        new KeyGesture(Key.B, ModifierKeys.Control),
                                    }
                );



            // The designer has no configured IoC container, so this branch avoids every IoC.Get
            // call.
            if (AppCommand.IsInDesignMode) {
                // In the designer the About and My Account resource texts are used as they are,
                // without the String.Format step the running branch applies.
                About = new RoutedUICommand(Resources.AboutMenu, "AboutCommand", typeof(AppCommand));
                ShowMyAccount = new RoutedUICommand(Resources.MyAccountMenu, "ShowMyAccountCommand", typeof(AppCommand));
                // DoNothingCommand gives designer bindings an always-enabled command that does
                // nothing, without resolving any service.
                RedeemCode = new DoNothingCommand();
                UpdateLicense = new DoNothingCommand();
            } else {
                // The brand name is inserted into the AboutMenu format string once, when the type
                // initializes, and the command's Text keeps that value afterwards.
                About = new RoutedUICommand(String.Format(Resources.AboutMenu, IoC.Get<IBrand>().BrandName), "AboutCommand", typeof(AppCommand));
                // LicenseService.Account is read only here, so the menu text shows the account
                // known at first use of AppCommand; a later sign-in or sign-out is reflected only
                // if something sets the command's Text again.
                ShowMyAccount = new RoutedUICommand(String.Format(Resources.MyAccountMenu, IoC.Get<LicenseService>().Account), "ShowMyAccountCommand", typeof(AppCommand));
                // Resolving RedeemCodeCommand runs its constructor, which subscribes the instance
                // to the event aggregator, so from this point it can receive SignInCompleteEvent.
                RedeemCode = IoC.Get<RedeemCodeCommand>();
                UpdateLicense = IoC.Get<UpdateLicenseCommand>();
            }
            
        }

        public static bool IsInDesignMode {
            get {
                if (isInDesignMode == null) {
                    DependencyProperty prop = DesignerProperties.IsInDesignModeProperty;
                    // Reads the default value of IsInDesignModeProperty as registered for
                    // FrameworkElement; a designer overrides that metadata to true, while a normal
                    // run leaves it false.
                    isInDesignMode = (bool)DependencyPropertyDescriptor.FromProperty(prop, typeof(FrameworkElement)).Metadata.DefaultValue;
                    // Fallback for the case where the metadata reports false: a current process
                    // name that starts with devenv (ordinal, so case-sensitive) still counts as
                    // design mode. For example, a process named devenv gives true, and any other
                    // name leaves the value false.
                    if (isInDesignMode != true && Process.GetCurrentProcess().ProcessName.StartsWith("devenv", StringComparison.Ordinal)) {
                        isInDesignMode = true;
                    }
                }
                // The cast cannot fail, because every path above leaves a value in the field.
                return (bool)isInDesignMode;
            }
        }
    }
}
