/*
 * Base for one page of the preferences dialog. It holds the shared preferences object plus a label
 * and an icon, and Load and Save are empty virtual hooks.
 */
using System;
using System.Windows.Media;
using Bookshelf.Base;
using Bookshelf.Shell.Properties;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
    public class PreferencePageViewModel : PropertyChangedBase
    {
        protected readonly WViewerPrefs fPrefs;

        public PreferencePageViewModel(WViewerPrefs prefs)
        {
            fPrefs = prefs;
        }

        public ImageSource Image { get; set; }
        public String Label { get; set; }

        /// <summary>
        /// Formats Label into the DetailLabel resource string; changing Label raises no notice for
        /// this property.
        /// </summary>
        public String DetailLabel
        {
            get
            {
                return string.Format(Resources.DetailLabel, Label);
            }
        }

        public virtual void Load()
        {
        }

        public virtual void Save()
        {
        }

        /// <summary>
        /// Falls back to the base text when Label is null.
        /// </summary>
        public override string ToString()
        {
            return Label ?? base.ToString();
        }
    }
}
