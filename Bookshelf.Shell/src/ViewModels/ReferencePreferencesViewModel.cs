using System.Collections.ObjectModel;
using System.Linq;

using Bookshelf.Base;

using Res = Bookshelf.Shell.Properties.Resources;

namespace Bookshelf.Shell.ViewModels
{
    /// <summary>
    /// Preference settings for which reference types should be available.
    /// </summary>
    public class ReferencePreferencesViewModel : PreferencePageViewModel
    {
        private readonly ImageResource fImageResource;
        private ReadOnlyCollection<OptionViewModel<string>> fDictionaries;

        /// <summary>
        /// A collection of check boxes, one for each supported reference type.
        /// </summary>
        public ReadOnlyCollection<OptionViewModel<string>> Dictionaries
        {
            get
            {
                if (fDictionaries == null)
                {
                    CreateDictionaryItems();
                }
                return fDictionaries;
            }
        }

        /// <summary>
        /// ReferencesPreferencesViewModel constructor.
        /// </summary>
        /// <param name="imageResource">A reference to the global image resource object.</param>
        /// <param name="prefs">A reference to the shelf user preferences object.</param>
        public ReferencePreferencesViewModel(ImageResource imageResource, WViewerPrefs prefs) : base(prefs)
        {
            this.fImageResource = imageResource;

            this.Image = this.fImageResource.References32;
            Label      = Res.References;
        }

        #region Private Methods

        private void CreateDictionaryItems()
        {
            var tmp = WTermsManager.GetDefinedDictionaries().Cast<WReferenceInfo>().Select(child => new OptionViewModel<string>(child.Title,
                fImageResource.GetIconForKind(child.Kind, IconSize.Small), "reference_visibility." + child.Title)).ToList();

            fDictionaries = new ReadOnlyCollection<OptionViewModel<string>>(tmp);
        }

        #endregion

        #region Base Class Overrides

        /// <summary>
        /// Normally called by PersistenceMgr via PreferencesViewModel to initialize prefs with
        /// all values for all options.
        /// </summary>
        public override void Load()
        {
            base.Load();
            foreach (var item in Dictionaries)
            {
                item.IsSelected = fPrefs.GetIntValue(item.GetValue(), 1) == 1;
            }
        }

        /// <summary>
        /// Save all prefs for this page.
        /// </summary>
        public override void Save()
        {
            base.Save();
            foreach (var item in Dictionaries)
            {
                SetReferencePref(item.GetValue(), (item.IsSelected ? 1 : 0));
            }
        }

        #endregion

        private void SetReferencePref(string key, int val)
        {
            if (fPrefs.GetIntValue(key, 1) != val)
            {
                fPrefs.SetValue(key, val);
            }
        }
    }
}
