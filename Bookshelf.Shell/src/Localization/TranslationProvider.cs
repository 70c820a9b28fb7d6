using System.Collections.Generic;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Shell.Localization
{
	/// <summary>
	/// Texts for the user interface from the program's resources. An option names what fills the text's {0}:
	/// "BrandName" or "ProductName" (from the brand), any other option is put in as it is.
	/// </summary>
	public class TranslationProvider : ITranslationProvider
	{
		private readonly IResources fRes;
		private readonly IBrand fBrand;
		private readonly ILogEx fLog;
		private readonly Dictionary<string, string> fTexts = new Dictionary<string, string>();

		public TranslationProvider(IResources res, IBrand brand, ILogEx log)
		{
			fRes = res;
			fBrand = brand;
			fLog = log;
		}

		public void OnLanguageChanged()
		{
			lock (fTexts)
			{
				fTexts.Clear();
			}
		}

		/// <summary>The text for the key; "#key#" when the resources have none.</summary>
		public object Translate(string key, string option)
		{
			string id = key + "|" + option;
			lock (fTexts)
			{
				string text;
				if (fTexts.TryGetValue(id, out text))
				{
					return text;
				}
				text = fRes.GetString(key);
				if (text == null)
				{
					fLog.Warn("No text for '{0}'", key);
					return "#" + key + "#";
				}
				if (!string.IsNullOrEmpty(option))
				{
					text = string.Format(text, option == "BrandName" ? fBrand.BrandName : option == "ProductName" ? fBrand.ProductName : option);
				}
				fTexts[id] = text;
				return text;
			}
		}
	}
}
