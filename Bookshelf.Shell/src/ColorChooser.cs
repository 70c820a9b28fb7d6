using System.Windows.Media;
using Bookshelf.Base;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;

namespace Bookshelf.Shell
{
	public class ColorChooser
	{
		/// <summary>Lets the user pick a colour, starting at the current one; null when cancelled.</summary>
		public WColor ShowDialog(Color current)
		{
			var dialog = IoC.Get<ColorSelectionViewModel>();
			dialog.ColorList = IoC.Get<ColorSelectionParameters>().ColorList;
			dialog.CurrentColor = new WColor(current.R, current.G, current.B);
			bool? result = IoC.Get<IWindowManager>().ShowDialog(dialog);
			if (result == true)
			{
				return dialog.SelectedColor;
			}
			return null;
		}
	}
}
