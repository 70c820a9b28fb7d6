namespace Bookshelf.Shell.ViewModels
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using Caliburn.Micro;

	/// <summary>
	/// View Model (view: PickListGroupView) used for rendering values that the backing
	/// model requests to be selected from.
	/// </summary>
	public class PickListGroupViewModel : PropertyChangedBase
	{
		private readonly string fDisplayName;
		private readonly string fId;

		private readonly List<OptionViewModel<string>> fRadioOptions;
		private readonly List<OptionViewModel<string>> fCheckBoxOptions;

		/// <summary>
		/// Initializes a new instance of the <see cref="PickListGroupViewModel" /> class.
		/// </summary>
		public PickListGroupViewModel()
			: this(null, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PickListGroupViewModel" /> class.
		/// </summary>
		/// <param name="displayName">Name of the display.</param>
		/// <param name="groupId">The group id.</param>
		public PickListGroupViewModel(string displayName, string groupId)
		{ 
			this.fDisplayName = displayName;
			this.fId = groupId;
			this.fRadioOptions = new List<OptionViewModel<string>>();
			this.fCheckBoxOptions = new List<OptionViewModel<string>>();
		}

		/// <summary>
		/// Gets a value indicating whether this instance has a label to display.
		/// </summary>
		/// <value><c>true</c> if this instance has label; otherwise, <c>false</c>.</value>
		public bool HasLabel
		{
			get
			{
				// Null or empty means no label; a whitespace-only name still counts as a label.
				return this.fDisplayName != null && !this.fDisplayName.Equals(string.Empty);
			}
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
		/// Gets the id.
		/// </summary>
		/// <value>The groups id.</value>
		public string Id
		{
			get
			{
				return this.fId;
			}
		}

		/// <summary>
		/// Gets the radio options.
		/// </summary>
		/// <value>The radio options.</value>
		public ReadOnlyCollection<OptionViewModel<string>> RadioOptions
		{
			get
			{
				// Each get wraps the live list, so later additions show up in a new read. The
				// wrapper raises no collection change events, so a bound view does not refresh by
				// itself.
				return new ReadOnlyCollection<OptionViewModel<string>>(this.fRadioOptions);
			}
		}

		/// <summary>
		/// Gets the check box options.
		/// </summary>
		/// <value>The check box options.</value>
		public ReadOnlyCollection<OptionViewModel<string>> CheckBoxOptions
		{
			get
			{
				return new ReadOnlyCollection<OptionViewModel<string>>(this.fCheckBoxOptions);
			}
		}

		/// <summary>
		/// Adds the radio option item.
		/// </summary>
		/// <param name="displayName">Display name for the option.</param>
		/// <param name="id">The id for the option.</param>
		/// <param name="isDefault">if set to <c>true</c> then this item is the default.</param>
		public void AddRadioOptionItem(string displayName, string id, bool isDefault) 
		{
			// Radio items share the group id as GroupName so they are exclusive within this group.
			// With a null id, GroupName ignores it and stays null. Nothing here limits isDefault
			// to one item.
			var item = new OptionViewModel<string>(displayName, id)
			                       {
			                           GroupName = this.fId,
			                           IsSelected = isDefault
			                       };

			this.fRadioOptions.Add(item);
		}

		/// <summary>
		/// Adds the check box option item.
		/// </summary>
		/// <param name="displayName">Display name for the option.</param>
		/// <param name="id">The id for the option.</param>
		/// <param name="isDefault">if set to <c>true</c> then this item is the default.</param>
		public void AddCheckBoxOptionItem(string displayName, string id, bool isDefault)
		{
			// Check boxes get no group name, so each one toggles on its own.
			var item = new OptionViewModel<string>(displayName, id) 
			                                 {
			                                     IsSelected = isDefault
			                                 };

			this.fCheckBoxOptions.Add(item);
		}
	}
}
