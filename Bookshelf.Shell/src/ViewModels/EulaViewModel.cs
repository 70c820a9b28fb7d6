/*
 * Decides at construction whether the end user license agreement still has to be shown, using a
 * stored preference flag, and if so loads the localized RTF text into EulaRtf for the view.
 * AcceptEula writes acceptance back under the same preference key and closes the screen, and the
 * window title is set once a view attaches.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Bookshelf.Base;
using Bookshelf.Shell.Properties;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
    public class EulaViewModel : Screen, IEulaViewModel
    {
        readonly WViewerPrefs fPrefs;

        /// <summary>
        /// Design-time constructor: leaves fPrefs null and loads no text.
        /// </summary>
        [DesignOnly(true)]
        public EulaViewModel()
        {

        }

        public EulaViewModel(WViewerPrefs prefs)
        {
            fPrefs = prefs;
            // A missing key reads as false, so the agreement is shown until it has been accepted
            // once.
            EulaAccepted = fPrefs.GetBooleanValue("startup.eula_done", false);
            if (!EulaAccepted)
            {
                LoadEulaText();
            }
            else
            {
                EulaRtf = string.Empty;
            }

            ViewAttached += OnViewAttached;
        }

        void OnViewAttached(object sender, ViewAttachedEventArgs e)
        {
            DisplayName = Resources.EULATitle;
        }

        public Boolean EulaExists
        {
            get;
            private set;
        }

        public Boolean EulaAccepted
        {
            get;
            private set;
        }

        public string EulaRtf
        {
            get;
            set;
        }

        bool IEulaViewModel.IsInitialized
        {
            get { return IsInitialized; }
        }

        public void AcceptEula()
        {
            EulaAccepted = true;
            fPrefs.SetValue("startup.eula_done", true);
            try
            {
                // TryClose can throw NotSupportedException here; it is swallowed, and the
                // acceptance already saved above stands.
                TryClose();
            }
            catch (System.NotSupportedException)
            {
                
            }
        }

        private void LoadEulaText()
        {
            try
            {
                var culture = Thread.CurrentThread.CurrentUICulture.Name;
                // For UI culture "fr-FR" this looks for "EULA.fr-FR.rtf" in the help folder, then
                // falls back to "EULA.en-US.rtf".
                var path = WOFileRef.HelpFolder + "\\EULA." + culture + ".rtf";
                if (!File.Exists(path))
                {
                    path = WOFileRef.HelpFolder + "\\EULA.en-US.rtf";
                }
                using (var sr = File.OpenText(path))
                {
                    EulaRtf = sr.ReadToEnd();
                    EulaExists = true;
                }
            }
            catch
            {
                // Any failure to find or read either file leaves the text empty and EulaExists
                // false.
                EulaRtf = string.Empty;
            }
        }
    }
}
