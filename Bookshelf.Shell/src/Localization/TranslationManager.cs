using System;
using System.Globalization;
using System.Threading;

namespace Bookshelf.Shell.Localization
{
	/// <summary>The language of the user interface and the texts in it, from the translation provider.</summary>
	public class TranslationManager
	{
		private readonly ITranslationProvider fProvider;

		public TranslationManager(ITranslationProvider provider)
		{
			fProvider = provider;
		}

		public event EventHandler LanguageChanged;

		public CultureInfo CurrentLanguage
		{
			get { return Thread.CurrentThread.CurrentUICulture; }
			set
			{
				if (value == null || value.Equals(Thread.CurrentThread.CurrentUICulture))
				{
					return;
				}
				Thread.CurrentThread.CurrentUICulture = value;
				fProvider.OnLanguageChanged();
				if (LanguageChanged != null)
				{
					LanguageChanged(this, EventArgs.Empty);
				}
			}
		}

		public object Translate(string key, string option)
		{
			return fProvider.Translate(key, option);
		}
	}
}
