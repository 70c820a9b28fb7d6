namespace Bookshelf.Shell.ViewModels
{
	using System;
	using Bookshelf.Base;
	using Bookshelf.Core.Interfaces;
	using Caliburn.Micro;

	/// <summary>
	/// Navigation tree item.
	/// </summary>
	public class NavTreeItemViewModel : TreeItemViewModel
	{
		/// <summary>
		/// The log.
		/// </summary>
		protected readonly ILogEx fLog;

		/// <summary>
		/// The image resource.
		/// </summary>
		protected readonly ImageResource fImageResource;

		/// <summary>
		/// Initializes a new instance of the <see cref="NavTreeItemViewModel" /> class.
		/// </summary>
		/// <param name="log">The log.</param>
		/// <param name="imageResource">The image resource.</param>
		public NavTreeItemViewModel(ILogEx log, ImageResource imageResource)
		{
			this.fLog = log;
			this.fImageResource = imageResource;
		}

		/// <summary>
		/// Initializes from the specified item.
		/// </summary>
		/// <param name="item">The item.</param>
		public virtual void Init(WNavTreeItem item)
		{
			Init(item, null);
		}

		/// <summary>
		/// Initializes the specified item.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="parent">The parent.</param>
		public virtual void Init(WNavTreeItem item, NavTreeItemViewModel parent)
		{
			// Init runs only once per instance; a later call is ignored even with a different item
			// or parent.
			if (this.Data != null)
			{
				return;
			}

			base.Init(parent);
			this.Data = item;
			LoadData();

			// Only a placeholder child is added here. LoadChildren clears it and builds the real
			// children on demand.
			if (item.HasChildren)
			{
				this.Children.Add(Placeholder);
			}
		}

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title.</value>
		public override string Title
		{
			get
			{
				return base.Title;
			}

			set
			{
				// Blank values are ignored. The equality check runs before trimming, so "Notes "
				// against a current "Notes" still writes "Notes" and renames again.
				if (string.IsNullOrWhiteSpace(value))
				{
					return;
				}

				if (value.Equals(base.Title))
				{
					return;
				}

				// Writing through base.Title avoids re-entering this setter; the trimmed value is
				// what reaches the collection or marker.
				base.Title = value.Trim();

				// A collection is renamed in the store and a marker gets a new label; other items
				// change only the displayed title.
				if (this.Data.IsBookshelfCollection)
				{
					this.Data.RenameCollection(base.Title);
				}
				else if (this.Data.IsMarkerItem)
				{
					this.Data.Marker.Label = base.Title;
				}

				NotifyOfPropertyChange(() => Title);
				NotifyOfPropertyChange(() => AutomationTitle);
			}
		}

		/// <summary>
		/// Gets or sets the data.
		/// </summary>
		/// <value>The data.</value>
		public WNavTreeItem Data
		{
			get;
			private set;
		}

		private bool fIsBusy;

		/// <summary>
		/// Gets or sets value indicating whether this node is busy.
		/// </summary>
		/// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
		public bool IsBusy
		{
			get
			{
				return this.fIsBusy;
			}
			set
			{
				if (value == this.fIsBusy)
				{
					return;
				}

				this.fIsBusy = value;
				NotifyOfPropertyChange(() => IsBusy);
			}
		}

		private bool fShowWarning;

		/// <summary>
		/// Gets or sets value indicating whether to show the warning indicator for this node.
		/// </summary>
		/// <value><c>true</c> if this instance shows the warning indicator; otherwise, <c>false</c>.</value>
		public bool ShowWarning
		{
			get
			{
				return this.fShowWarning;
			}
			set
			{
				if (value == this.fShowWarning)
				{
					return;
				}

				this.fShowWarning = value;
				NotifyOfPropertyChange(() => ShowWarning);
			}
		}

		/// <summary>
		/// Gets the parent as a NavTreeItemViewModel.
		/// </summary>
		/// <value>The parent.</value>
		public NavTreeItemViewModel Parent
		{
			get
			{
				return this.fParent as NavTreeItemViewModel;
			}
		}

		/// <summary>
		/// Loads the data.
		/// </summary>
		public void LoadData()
		{
			// base.Title is used so loading does not trigger the override's rename of the
			// collection or marker.
			base.Title = this.Data.Title;

			LoadImage();
		}

		/// <summary>
		/// Loads the children.
		/// </summary>
		public override void LoadChildren()
		{
			try
			{
				if (this.Data.HasChildren)
				{
					this.Children.Clear();
					// Each child gets a fresh view model from IoC, so its Init is never skipped.
					// On an exception it is logged and Children can be left partly filled.
					foreach (WNavTreeItem child in this.Data.Items)
					{
						var ni = IoC.Get<NavTreeItemViewModel>();
						ni.Init(child, this);
						this.Children.Add(ni);
					}
				}
			}
			catch (Exception ex)
			{
				this.fLog.Error(ex);
			}
		}

		/// <summary>
		/// Loads the image.
		/// </summary>
		protected virtual void LoadImage()
		{
			// An Undefined icon type falls back to the custom folder icon.
			Image = fImageResource.GetImage(
				Data.IconType == NavTreeIcon.Undefined ? NavTreeIcon.Folder_Custom : Data.IconType,
				IconSize.Small);
		}
	}
}
