using System.Windows.Media;

namespace Bookshelf.Shell.ViewModels
{
	/// <summary>
	/// Plain holder of tooltip values for one asset. Its setters raise no change notification, so
	/// values should be assigned before the tooltip is bound.
	/// </summary>
	public class AssetTooltipViewModel
	{
		/// <summary>
		/// Gets or sets a book title.
		/// </summary>
		public string Title
		{
			get { return fTitle; }
			set { fTitle = value; }
		}

		/// <summary>
		/// Gets or sets a book author.
		/// </summary>
		public string Author
		{
			get { return fAuthor; }
			set { fAuthor = value; }
		}

		/// <summary>
		/// Gets or sets a book cover.
		/// </summary>
		public ImageSource Cover
		{
			get { return fCover; }
			set { fCover = value; }
		}

		/// <summary>
		/// Gets or sets a copy limit.
		/// </summary>
		public string CopyLimit
		{
			// This is kept as display text, like the dates and version below. Any formatting must
			// happen before it is assigned.
			get { return fCopyLimit; }
			set { fCopyLimit = value; }
		}

		/// <summary>
		/// Gets or sets a print limit.
		/// </summary>
		public string PrintLimit
		{
			get { return fPrintLimit; }
			set { fPrintLimit = value; }
		}

		/// <summary>
		/// Gets or sets a created date of an asset.
		/// </summary>
		public string CreatedDate
		{
			get { return fCreatedDate; }
			set { fCreatedDate = value; }
		}

		/// <summary>
		/// Gets or sets a version of an asset.
		/// </summary>
		public string Version
		{
			get { return fVersion; }
			set { fVersion = value; }
		}

		/// <summary>
		/// Gets or sets a format of an asset.
		/// </summary>
		public string Format
		{
			get { return fFormat; }
			set { fFormat = value; }
		}
		
		/// <summary>
		/// Gets or sets a publication date of a book.
		/// </summary>
		public string PublicationDate
		{
			get { return fPublicationDate; }
			set { fPublicationDate = value; }
		}

		/// <summary>
		/// Gets or sets a VBID of a book.
		/// </summary>
		public string VBID
		{
			get { return fVBID; }
			set { fVBID = value; }
		}

		string fTitle;
		string fAuthor;
		ImageSource fCover;
		string fCopyLimit;
		string fPrintLimit;
		string fCreatedDate;
		string fVersion;
		string fFormat;
		string fPublicationDate;
		string fVBID;
	}
}
