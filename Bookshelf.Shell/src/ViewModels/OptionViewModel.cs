namespace Bookshelf.Shell.ViewModels
{
	using System;
	using System.Windows.Media;
	using Caliburn.Micro;

	/// <summary>
	/// Base view model for an option (such as a radio button or combo box item)
	/// </summary>
	/// <typeparam name="TValue">backing type for the option.</typeparam>
	public class OptionViewModel<TValue> : PropertyChangedBase, IComparable<OptionViewModel<TValue>>
	{
		/// <summary>
		/// Int32.MinValue marks "no sort value", so passing it explicitly is treated as unset.
		/// </summary>
		private const int UnsetSortValue = Int32.MinValue;
		private readonly string fDisplayName;
		private readonly ImageSource fImage;
		private readonly int fSortValue;
		private readonly TValue fValue;

		private bool fIsSelected;
		private string fGroupName;

		/// <summary>
		/// Initializes a new instance of the <see cref="OptionViewModel" /> class.
		/// </summary>
		/// <param name="displayName">the display name.</param>
		/// <param name="value">the value.</param>
		public OptionViewModel(string displayName, TValue value)
			: this(displayName, null, value, UnsetSortValue)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OptionViewModel" /> class.
		/// </summary>
		/// <param name="displayName">the display name.</param>
		/// <param name="img">the image.</param>
		/// <param name="value">the value.</param>
		public OptionViewModel(string displayName, ImageSource img, TValue value)
			: this(displayName, img, value, UnsetSortValue)
		{
		}

        /// <summary>
		/// Initializes a new instance of the <see cref="OptionViewModel" /> class.
		/// </summary>
		/// <param name="displayName">the display name.</param>
		/// <param name="img">the image.</param>
		/// <param name="value">the value.</param>
        /// <param name="sortValue">a sort value.</param>
		public OptionViewModel(string displayName, ImageSource img, TValue value, int sortValue)
		{
			this.fDisplayName = displayName;
			this.fImage = img;
			this.fValue = value;
			this.fSortValue = sortValue;
		}

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <value>The display name.</value>
		public string DisplayName
		{
			get
			{
				return this.fDisplayName;
			}
		}

		/// <summary>
		/// Gets the image display name.
		/// </summary>
		/// <value>The display image.</value>
		public ImageSource DisplayImage
		{
			get
			{
				return this.fImage;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is selected.
		/// </summary>
		/// <value>True if this instance is the selected one from the group, false otherwise.</value>
		public bool IsSelected
		{
			get 
			{
				return this.fIsSelected;
			}
			set
			{
				// No notification is raised when the value does not change.
				if (value == this.fIsSelected)
				{
					return;
				}

				this.fIsSelected = value;
				NotifyOfPropertyChange(() => IsSelected);
			}
		}

		/// <summary>
		/// Gets or sets the name of the group. Set this to create a multiple selection list.
		/// </summary>
		/// <value>The name of the group.</value>
		public string GroupName
		{
			get
			{
				return this.fGroupName;
			}

			set
			{
				// Null is ignored, so once a group name is set it cannot be cleared back to null.
				if (value != null && !value.Equals(this.fGroupName))
				{
					this.fGroupName = value;
					NotifyOfPropertyChange(() => GroupName);
				}
			}
		}

		/// <summary>
		/// Gets the sortValue can be used instead of sorting the collection alphabetically.
		/// </summary>
		/// <value>The value of var.</value>
		public int SortValue
		{
			get { return this.fSortValue; }
		}

		internal TValue GetValue() 
		{
			return this.fValue;
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString()
		{
			if (!string.IsNullOrEmpty(this.fDisplayName))
			{
				return this.fDisplayName;
			}

			// Without a display name, the type name from the base ToString is returned.
			return base.ToString();
		}

		/// <summary>
		/// Compares this instance with other to sort.
		/// </summary>
		/// <param name="other">An object to compare with this instance.</param>
		/// <returns>a value that indicates the relative order of the objects being compared.</returns>
		public int CompareTo(OptionViewModel<TValue> other)
		{
			if (other == null)
			{
				// A null option sorts after this one.
				return -1;
			}

			// Options with sort values come first, in numeric order; the rest follow in
			// DisplayName order. For example, 2, unset "A" and 1 sort as 1, 2, "A".
			if (SortValue == UnsetSortValue && other.SortValue == UnsetSortValue)
			{
				return DisplayName.CompareTo(other.DisplayName);
			}
			
			if (SortValue != UnsetSortValue && other.SortValue != UnsetSortValue)
			{
				return SortValue.CompareTo(other.SortValue);
			}

			if (SortValue != UnsetSortValue && other.SortValue == UnsetSortValue)
			{
				return -1;
			}

			return 1;
		}
	}
}
