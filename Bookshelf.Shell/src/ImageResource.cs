using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Shell
{
	/// <summary>
	/// The program's images, each loaded once from IResources by file name (the brand's images by the names IBrand
	/// gives). Without its own resource an image is the blank placeholder.
	/// </summary>
	public partial class ImageResource
	{
		private readonly IBrand fBrand;
		private readonly IResources fRes;
		private readonly Dictionary<string, ImageSource> fImages = new Dictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);
		private Cursor fOpenHandCursor;
		private Cursor fGrabHandCursor;

		/// <summary>For the designer: the program's own resources, no brand.</summary>
		public ImageResource() : this(null, new ShellResources(null))
		{
		}

		public ImageResource(IBrand brand, IResources res)
		{
			fBrand = brand;
			fRes = res;
		}

		public Cursor OpenHandCursor => fOpenHandCursor ?? (fOpenHandCursor = LoadCursor("OpenHand.cur", Cursors.Hand));
		public Cursor GrabHandCursor => fGrabHandCursor ?? (fGrabHandCursor = LoadCursor("GrabHand.cur", Cursors.SizeAll));

		public ImageSource GetIconForKind(string kind, IconSize size)
		{
			return Image(string.Format("Kind{0}{1}.png", kind, size == IconSize.Small ? 16 : 32));
		}

		#region brand images
		public ImageSource AppIcon48 => Image(fBrand != null ? fBrand.AppIcon48 : "AppIcon48.png");
		public ImageSource Bookshelf32 => Image(fBrand != null ? fBrand.Bookshelf32 : "Bookshelf32.png");
		public ImageSource General32 => Image(fBrand != null ? fBrand.General32 : "General32.png");
		public ImageSource Colors32 => Image(fBrand != null ? fBrand.Colors32 : "Colors32.png");
		public ImageSource References32 => Image(fBrand != null ? fBrand.References32 : "References32.png");
		public ImageSource BrowserViewMenu32 => Image(fBrand != null ? fBrand.BrowserViewMenu32 : "BrowserViewMenu32.png");
		public ImageSource ReadingViewMenu32 => Image(fBrand != null ? fBrand.ReadingViewMenu32 : "ReadingViewMenu32.png");
		public ImageSource ColumnViewMenu32 => Image(fBrand != null ? fBrand.ColumnViewMenu32 : "ColumnViewMenu32.png");
		public ImageSource ContinuousViewMenu32 => Image(fBrand != null ? fBrand.ContinuousViewMenu32 : "ContinuousViewMenu32.png");
		#endregion

		#region program images
		public ImageSource WarningImage => Image("WarningImage.png");
		public ImageSource WarningIcon32 => Image("WarningIcon32.png");
		public ImageSource SystemIconsQuestion => Image("SystemIconsQuestion.png");
		public ImageSource SystemIconsWarning => Image("SystemIconsWarning.png");
		public ImageSource BookIcon32 => Image("BookIcon32.png");
		public ImageSource BookshelfGroupIcon32 => Image("BookshelfGroupIcon32.png");
		public ImageSource FolderIcon32 => Image("FolderIcon32.png");
		public ImageSource GenericIcon32 => Image("GenericIcon32.png");
		public ImageSource Person32 => Image("Person32.png");
		public ImageSource ChapterTab => Image("ChapterTab.png");
		public ImageSource NoteTab => Image("NoteTab.png");
		public ImageSource TermTab => Image("TermTab.png");
		public ImageSource FigureTab => Image("FigureTab.png");
		public ImageSource AudioBadge => Image("AudioBadge.png");
		public ImageSource VideoBadge => Image("VideoBadge.png");
		public ImageSource ChapterBadge => Image("ChapterBadge.png");
		public ImageSource PageBadge => Image("PageBadge.png");
		public ImageSource MissingBadge => Image("MissingBadge.png");
		public ImageSource ImageUrlBadge => Image("ImageUrlBadge.png");
		public ImageSource InternetItemBadge => Image("InternetItemBadge.png");
		public ImageSource AudioCover => Image("AudioCover.png");
		public ImageSource VideoCover => Image("VideoCover.png");
		public ImageSource ImageCover => Image("ImageCover.png");
		public ImageSource ImageUrlCover => Image("ImageUrlCover.png");
		public ImageSource InternetItemCover => Image("InternetItemCover.png");
		public ImageSource BlankCover => Image("BlankCover.png");
		public ImageSource GenericCover => Image("GenericCover.png");
		#endregion

		#region flags
		public ImageSource FlagBrazil16 => Image("FlagBrazil16.png");
		public ImageSource FlagBulgaria16 => Image("FlagBulgaria16.png");
		public ImageSource FlagCanada16 => Image("FlagCanada16.png");
		public ImageSource FlagChina16 => Image("FlagChina16.png");
		public ImageSource FlagCzechRepublic16 => Image("FlagCzechRepublic16.png");
		public ImageSource FlagDenmark16 => Image("FlagDenmark16.png");
		public ImageSource FlagFinland16 => Image("FlagFinland16.png");
		public ImageSource FlagFrance16 => Image("FlagFrance16.png");
		public ImageSource FlagGermany16 => Image("FlagGermany16.png");
		public ImageSource FlagGreece16 => Image("FlagGreece16.png");
		public ImageSource FlagHungary16 => Image("FlagHungary16.png");
		public ImageSource FlagIceland16 => Image("FlagIceland16.png");
		public ImageSource FlagIndia16 => Image("FlagIndia16.png");
		public ImageSource FlagIreland16 => Image("FlagIreland16.png");
		public ImageSource FlagIsrael16 => Image("FlagIsrael16.png");
		public ImageSource FlagItaly16 => Image("FlagItaly16.png");
		public ImageSource FlagJapan16 => Image("FlagJapan16.png");
		public ImageSource FlagKorea16 => Image("FlagKorea16.png");
		public ImageSource FlagMexico16 => Image("FlagMexico16.png");
		public ImageSource FlagNetherlands16 => Image("FlagNetherlands16.png");
		public ImageSource FlagNorway16 => Image("FlagNorway16.png");
		public ImageSource FlagPhilippines16 => Image("FlagPhilippines16.png");
		public ImageSource FlagPoland16 => Image("FlagPoland16.png");
		public ImageSource FlagPortugal16 => Image("FlagPortugal16.png");
		public ImageSource FlagRomania16 => Image("FlagRomania16.png");
		public ImageSource FlagRussia16 => Image("FlagRussia16.png");
		public ImageSource FlagSaudiArabia16 => Image("FlagSaudiArabia16.png");
		public ImageSource FlagSpain16 => Image("FlagSpain16.png");
		public ImageSource FlagSweden16 => Image("FlagSweden16.png");
		public ImageSource FlagTaiwan16 => Image("FlagTaiwan16.png");
		public ImageSource FlagThailand16 => Image("FlagThailand16.png");
		public ImageSource FlagTurkey16 => Image("FlagTurkey16.png");
		public ImageSource FlagUnitedKingdom16 => Image("FlagUnitedKingdom16.png");
		public ImageSource FlagUnitedStates16 => Image("FlagUnitedStates16.png");
		public ImageSource FlagVietnam16 => Image("FlagVietnam16.png");
		public ImageSource FlagWales16 => Image("FlagWales16.png");
		#endregion

		private ImageSource Image(string name)
		{
			lock (fImages)
			{
				ImageSource image;
				if (!fImages.TryGetValue(name, out image))
				{
					image = ToImage(fRes.GetImageData(name));
					fImages[name] = image;
				}
				return image;
			}
		}

		private static BitmapSource ToImage(byte[] data)
		{
			var image = new BitmapImage();
			image.BeginInit();
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.StreamSource = new MemoryStream(data);
			image.EndInit();
			image.Freeze();
			return image;
		}

		private Cursor LoadCursor(string name, Cursor fallback)
		{
			Stream stream = fRes.GetResourceStream("Bookshelf.Shell.Images." + name);
			return stream != null ? new Cursor(stream) : fallback;
		}
	}
}
