using System.ComponentModel;
using System.IO;

namespace Bookshelf.Shell.Tasks
{
	/// <summary>Copies CopyData.SrcFile to CopyData.DestFile in chunks, reporting progress; a cancelled copy is removed.</summary>
	public class AsyncCopyFile : AsyncTask
	{
		private const int cBufferSize = 64 * 1024;

		public AsyncCopyFile(CopyData copyData)
		{
			CopyData = copyData;
		}

		public CopyData CopyData { get; private set; }

		protected override void ExecuteTask(object sender, DoWorkEventArgs e)
		{
			string folder = Path.GetDirectoryName(CopyData.DestFile);
			if (!string.IsNullOrEmpty(folder))
			{
				Directory.CreateDirectory(folder);
			}

			using (var src = new FileStream(CopyData.SrcFile, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (var dest = new FileStream(CopyData.DestFile, FileMode.Create, FileAccess.Write))
			{
				// progress is reported in ints: shift large sizes down
				long length = src.Length;
				int shift = 0;
				while ((length >> shift) > int.MaxValue)
				{
					shift += 10;
				}

				var buffer = new byte[cBufferSize];
				long copied = 0;
				int read;
				ReportProgress(0, (int)(length >> shift));
				while ((read = src.Read(buffer, 0, buffer.Length)) > 0)
				{
					if (Cancelled)
					{
						break;
					}
					dest.Write(buffer, 0, read);
					copied += read;
					ReportProgress((int)(copied >> shift), (int)(length >> shift));
				}
			}

			if (Cancelled)
			{
				File.Delete(CopyData.DestFile);
			}
		}
	}
}
