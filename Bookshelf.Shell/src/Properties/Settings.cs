using System.Configuration;

namespace Bookshelf.Shell.Properties
{
	/// <summary>The program's own settings (application scope, defaults below).</summary>
	public sealed class Settings : ApplicationSettingsBase
	{
		private static readonly Settings fDefault = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return fDefault; }
		}

		/// <summary>Lightness (0 to 1) of the highlight colour in which table-of-contents search titles are drawn.</summary>
		[ApplicationScopedSetting]
		[DefaultSettingValue("0.35")]
		public double TocTitleDarken
		{
			get { return (double)this["TocTitleDarken"]; }
		}
	}
}
