using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Bookshelf.Base;

namespace Bookshelf.Shell
{
	public partial class ImageResource
	{
		public ImageSource GetImage(NavTreeIcon icon, IconSize size)
		{
			return Image(string.Format("{0}{1}.png", icon, size == IconSize.Small ? 16 : 32));
		}

		/// <summary>The cover of the book the URL names, read from its file; null when it has none.</summary>
		public BitmapSource GetPreviewForUrl(string url)
		{
			WEPUBBook book = WEPUBBook.GetBook(url);
			System.Drawing.Image cover = book != null ? book.CoverImage : null;
			if (cover == null)
			{
				return null;
			}
			using (var data = new MemoryStream())
			{
				cover.Save(data, ImageFormat.Png);
				return ToImage(data.ToArray());
			}
		}
	}
}
