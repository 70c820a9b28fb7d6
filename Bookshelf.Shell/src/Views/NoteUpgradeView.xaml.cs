using System.Windows;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
	/// <summary>
	/// Notes Upgrade View Interaction Logic
	/// </summary>
	public partial class NoteUpgradeView
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public NoteUpgradeView()
		{
			// Named elements declared in the XAML exist only after this call.
			this.InitializeComponent();
		}
	}
}
