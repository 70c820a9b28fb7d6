/*
 * Holds three drag-and-drop flags for data binding. Each setter raises a change notification only
 * when the value really changes, so rebinding the same value stays silent.
 */
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
	#region DragDropViewModel

	public class DragDropViewModel : PropertyChangedBase
	{
		#region Members
		private bool fAllowDrag;
		private bool fAllowDrop;
		private bool fIsDropTarget;
		#endregion

		#region Construction
		/// <summary>
		/// No setup; all three flags start out false.
		/// </summary>
		public DragDropViewModel()
		{
		}
		#endregion

		#region Properties

		public bool AllowDrag
		{
			get { return fAllowDrag; }
			set
			{
				if (fAllowDrag != value)
				{
					fAllowDrag = value;
					NotifyOfPropertyChange(() => AllowDrag);
				}
			}
		}
		//----------------------------------
		public bool AllowDrop
		{
			get { return fAllowDrop; }
			set
			{
				if (fAllowDrop != value)
				{
					fAllowDrop = value;
					NotifyOfPropertyChange(() => AllowDrop);
				}
			}
		}
		//----------------------------------
		public bool IsDropTarget
		{
			get { return fIsDropTarget; }
			set
			{
				if (fIsDropTarget != value)
				{
					fIsDropTarget = value;
					NotifyOfPropertyChange(() => IsDropTarget);
				}
			}
		}
		#endregion
	}
	#endregion
}
