namespace Bookshelf.Shell.Tasks
{
	/// <summary>One file of a copy: the asset it holds, where it comes from and goes to, its place in the queue.</summary>
	public class CopyData
	{
		public string AssetUrl { get; set; }
		public string SrcFile { get; set; }
		public string DestFile { get; set; }
		public int QueuePosition { get; set; }

		/// <summary>Equal to a copy of the same asset, or to the asset's URL itself.</summary>
		public override bool Equals(object obj)
		{
			var url = obj as string;
			if (url != null)
			{
				return url.Equals(AssetUrl);
			}
			var other = obj as CopyData;
			return other != null && Equals(other.AssetUrl, AssetUrl);
		}

		public override int GetHashCode()
		{
			return AssetUrl == null ? 0 : AssetUrl.GetHashCode();
		}
	}
}
