/*
 * Translates a key with an option into an object, and reacts to language changes.
 */
namespace Bookshelf.Shell.Localization
{

    public interface ITranslationProvider
	{
		void OnLanguageChanged();
		object Translate(string key, string option);
    }
}
