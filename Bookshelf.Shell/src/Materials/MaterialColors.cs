using System.Windows.Media;

namespace Bookshelf.Shell.Materials
{
	/// <summary>The program's named colours.</summary>
	public static class MaterialColors
	{
		public static readonly Color Gray = Color.FromRgb(0x75, 0x75, 0x75);
	}
}
