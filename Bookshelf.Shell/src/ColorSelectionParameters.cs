using System.Collections.Generic;
using Bookshelf.Base;

namespace Bookshelf.Shell
{
	/// <summary>What the colour dialog offers: the palette to choose from.</summary>
	public class ColorSelectionParameters
	{
		private static readonly byte[][] cPalette =
		{
			new byte[] { 0x00, 0x00, 0x00 }, new byte[] { 0x80, 0x80, 0x80 }, new byte[] { 0xC0, 0xC0, 0xC0 }, new byte[] { 0xFF, 0xFF, 0xFF },
			new byte[] { 0x80, 0x00, 0x00 }, new byte[] { 0xFF, 0x00, 0x00 }, new byte[] { 0x80, 0x80, 0x00 }, new byte[] { 0xFF, 0xFF, 0x00 },
			new byte[] { 0x00, 0x80, 0x00 }, new byte[] { 0x00, 0xFF, 0x00 }, new byte[] { 0x00, 0x80, 0x80 }, new byte[] { 0x00, 0xFF, 0xFF },
			new byte[] { 0x00, 0x00, 0x80 }, new byte[] { 0x00, 0x00, 0xFF }, new byte[] { 0x80, 0x00, 0x80 }, new byte[] { 0xFF, 0x00, 0xFF }
		};

		public ColorSelectionParameters()
		{
			ColorList = new List<WColor>();
			foreach (byte[] rgb in cPalette)
			{
				ColorList.Add(new WColor(rgb[0], rgb[1], rgb[2]));
			}
		}

		public ICollection<WColor> ColorList { get; private set; }
	}
}
