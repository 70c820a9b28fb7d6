/*
 * Preference page where the user picks one language from a fixed list of culture codes, each shown
 * with a flag image and a name read from the resources in that language's own culture.
 * LanguageOptions builds the list on its first read. Load copies OverrideLanguage and
 * PreferredLanguage out of the shared prefs object and selects the option whose value matches the
 * stored code. Save writes the flag back, and writes the code only when an option is selected.
 */
using System.Windows.Media;
using System.Collections.Generic;
using System.Globalization;

namespace Bookshelf.Shell.ViewModels {
	/// <summary>
	/// The page for letting users override the system language on a per-program level
	/// (separate so that editors can personally like, say, French while still living in
	/// an English environment)
	/// </summary>
	public class LanguagePreferencesViewModel : PreferencePageViewModel {

		
		private readonly ImageResource fImageResource;
		/// <summary>
		/// Stays null until LanguageOptions is first read, so building the options and their
		/// CultureInfo objects is put off until the page needs them.
		/// </summary>
		private System.Collections.ObjectModel.ReadOnlyCollection<OptionViewModel<string>> fLanguageOptions;
		private OptionViewModel<string> fPreferredLanguage;

		public LanguagePreferencesViewModel (Bookshelf.Base.WViewerPrefs prefs, ImageResource imageResource)
			: base(prefs) {
			fImageResource = imageResource;
			Image = fImageResource.GenericIcon32;
			Label = Properties.Resources.Language;
		}

		public bool OverrideSystemLanguage { get; set;}

		public OptionViewModel<string> PreferredLanguage { 
			get {return fPreferredLanguage;}
			set {
				// Null is ignored, so once an option is chosen the setter cannot clear it.
				// PreferredLanguageText is also notified because its value comes from this field.
				if (value != null && value != fPreferredLanguage) {
					fPreferredLanguage = value;
					NotifyOfPropertyChange(() => PreferredLanguage);
					NotifyOfPropertyChange(() => PreferredLanguageText);
				}
			}
		}

		public string PreferredLanguageText { 
			// Empty until an option has been chosen, either by the user or by Load.
			get {return fPreferredLanguage == null ? string.Empty : fPreferredLanguage.DisplayName;}
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<OptionViewModel<string>> LanguageOptions { 
			get {
				// Built on demand; by this point the constructor has already set fImageResource,
				// which CreateLanguageOptions reads for the flags.
				if (fLanguageOptions == null) {
					CreateLanguageOptions();
				}
				return fLanguageOptions;
			}
		}

		private void CreateLanguageOptions() {
			// The third argument of each entry is the culture code that Save stores. Catalan and
			// Spanish (Spain) both use FlagSpain16.
			List<OptionViewModel<string>> list = new List<OptionViewModel<string>>() {
				GetEntry("LanguageArabic", fImageResource.FlagSaudiArabia16, "ar-SA"),
				GetEntry("LanguageBulgarian", fImageResource.FlagBulgaria16, "bg-BG"),
				GetEntry("LanguageCatalanSpain", fImageResource.FlagSpain16, "ca-ES"),
				GetEntry("LanguageChineseSimplified", fImageResource.FlagChina16, "zh-Hans"),
				GetEntry("LanguageChineseTraditional", fImageResource.FlagTaiwan16, "zh-Hant"),
				GetEntry("LanguageCzech", fImageResource.FlagCzechRepublic16, "cs-CZ"),
				GetEntry("LanguageDanish", fImageResource.FlagDenmark16, "da-DK"),
				GetEntry("LanguageDutch", fImageResource.FlagNetherlands16, "nl-NL"),
				GetEntry("LanguageEnglishUK", fImageResource.FlagUnitedKingdom16, "en-GB"),
				GetEntry("LanguageEnglishUS", fImageResource.FlagUnitedStates16, "en-US"),
				GetEntry("LanguageFilipino", fImageResource.FlagPhilippines16, "fil-PH"),
				GetEntry("LanguageFinnish", fImageResource.FlagFinland16, "fi-FI"),
				GetEntry("LanguageFrenchCanada", fImageResource.FlagCanada16, "fr-CA"),
				GetEntry("LanguageFrenchFrance", fImageResource.FlagFrance16, "fr-FR"),
				GetEntry("LanguageGerman", fImageResource.FlagGermany16, "de-DE"),
				GetEntry("LanguageGreek", fImageResource.FlagGreece16, "el-GR"),
				GetEntry("LanguageHebrew", fImageResource.FlagIsrael16, "he-IL"),
				GetEntry("LanguageHindi", fImageResource.FlagIndia16, "hi-IN"),
				GetEntry("LanguageHungarian", fImageResource.FlagHungary16, "hu-HU"),
				GetEntry("LanguageIcelandic", fImageResource.FlagIceland16, "is-IS"),
				GetEntry("LanguageIrishGaelic", fImageResource.FlagIreland16, "ga-IE"),
				GetEntry("LanguageItalian", fImageResource.FlagItaly16, "it-IT"),
				GetEntry("LanguageJapanese", fImageResource.FlagJapan16, "ja-JP"),
				GetEntry("LanguageKorean", fImageResource.FlagKorea16, "ko-KR"),
				GetEntry("LanguageNorwegian", fImageResource.FlagNorway16, "nb-NO"),
				GetEntry("LanguagePolish", fImageResource.FlagPoland16, "pl-PL"),
				GetEntry("LanguagePortugueseBrazil", fImageResource.FlagBrazil16, "pt-BR"),
				GetEntry("LanguagePortuguesePortugal", fImageResource.FlagPortugal16, "pt-PT"),
				GetEntry("LanguageRomanian", fImageResource.FlagRomania16, "ro-RO"),
				GetEntry("LanguageRussian", fImageResource.FlagRussia16, "ru-RU"),
				GetEntry("LanguageSpanishMexico", fImageResource.FlagMexico16, "es-MX"),
				GetEntry("LanguageSpanishSpain", fImageResource.FlagSpain16, "es-ES"),
				GetEntry("LanguageSwedish", fImageResource.FlagSweden16, "sv-SE"),
				GetEntry("LanguageThai", fImageResource.FlagThailand16, "th-TH"),
				GetEntry("LanguageTurkish", fImageResource.FlagTurkey16, "tr-TR"),
				GetEntry("LanguageVietnamese", fImageResource.FlagVietnam16, "vi-VN"),
				GetEntry("LanguageWelsh", fImageResource.FlagWales16, "cy-GB")
			};
			fLanguageOptions = new System.Collections.ObjectModel.ReadOnlyCollection<OptionViewModel<string>>(list);
		}

		private OptionViewModel<string> GetEntry(string rKey, ImageSource img, string rCulture) {
			// Throws CultureNotFoundException if the platform does not recognise the code, which
			// would abort building the whole list.
			CultureInfo ci = new CultureInfo(rCulture);
			// Looking the key up under the entry's own culture names each language in that
			// language (for example, German under "de-DE"), with the ResourceManager's usual
			// fallback to neutral resources when no localized string exists.
			return new OptionViewModel<string>(Properties.Resources.ResourceManager.GetString(rKey, ci), img, rCulture);
		}

		public override void Load() {
			base.Load();
			this.OverrideSystemLanguage = fPrefs.OverrideLanguage;
			string lang = fPrefs.PreferredLanguage;
			// string.Equals is ordinal and case-sensitive, so a stored "en-us" matches nothing.
			// When no option matches, or the stored code is null, PreferredLanguage keeps its
			// previous value.
			foreach (OptionViewModel<string> option in this.LanguageOptions) {
				if (option.GetValue().Equals(lang)) {
					this.PreferredLanguage = option;
				}
			}
		}

		public override void Save() {
			base.Save();
			fPrefs.OverrideLanguage = this.OverrideSystemLanguage;
			// With nothing selected, the stored code is left as it was rather than cleared.
			if (this.PreferredLanguage != null) {
				fPrefs.PreferredLanguage = this.PreferredLanguage.GetValue();
			}
		}
	}
}
