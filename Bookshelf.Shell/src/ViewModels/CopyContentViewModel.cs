/*
 * Feeds a copy view with the source's copy state and its instructions page, using a
 * CopyInfoViewModel resolved from the IoC container. SetCategory leaves validation and scanning to
 * that inner view model. For an optical or removable-disk source it then picks a CopyIndex.html in
 * the source folder, or default HTML built from a resource when that file is absent.
 */
using Bookshelf.Base;
using Bookshelf.Core;
using Caliburn.Micro;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;

namespace Bookshelf.Shell.ViewModels
{
	#region CopyContentViewModel

	public class CopyContentViewModel : PropertyChangedBase
	{
		private readonly CopyInfoViewModel fCopyInfoViewModel;

		public CopyContentViewModel()
		{
			fCopyInfoViewModel = IoC.Get<CopyInfoViewModel>();
		}
		public string CustomTextFile { get; set; }
		public string DefaultHtml { get; set; }
		public CopyInfoViewModel CopyInfo { get { return fCopyInfoViewModel; } }

		public bool SetCategory(ArrayList categories)
		{
			bool retVal = false;

			if (fCopyInfoViewModel.SetCategory(categories))
			{
				WNavTreeItem item = categories[0] as WNavTreeItem;
				if (item != null && (item.IsOpticalDriveCategory || item.IsRemovableDiskCategory))
				{
					// True even when the instructions file is missing, so the result reports a
					// usable optical or removable source rather than the presence of a custom
					// page.
					retVal = true;
					// if copy source has custom instructions set them otherwise set default text
					string instructionsFile = item.FolderPath + Path.DirectorySeparatorChar + "CopyIndex.html";
					if (File.Exists(instructionsFile))
					{
						// Exposed as a file URI built by prefixing the path. DefaultHtml is not
						// rebuilt here and keeps any earlier value.
						CustomTextFile = "file:///" + instructionsFile;
					}
					else
					{
						CustomTextFile = string.Empty;
						SetDefaultCopyBrowserText();
					}
				}
			}

			return retVal;
		}

		private void SetDefaultCopyBrowserText()
		{
			StringBuilder html = new StringBuilder();
			html.Append(@"<html><body style=""font: 12px Geneva, Arial, Helvetica, sans-serif; margin: 10px"">");
			html.Append(Properties.Resources.CopyContentHTML);
			html.Append("</body></html>");

			DefaultHtml = html.ToString();
		}
		//----------------------------------
		public void FreeResources()
		{
			fCopyInfoViewModel.FreeResources();
		}
	}

	#endregion
}
