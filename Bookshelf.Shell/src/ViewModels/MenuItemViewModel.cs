namespace Bookshelf.Shell.ViewModels
{
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using Bookshelf.Core;
	using Caliburn.Micro;
	using JalreRio.Core;

	/// <summary>
	/// Context menu item view model.
	/// </summary>
	public class MenuItemViewModel : PropertyChangedBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MenuItemViewModel"/> class.
		/// </summary>
		public MenuItemViewModel()
		{
			// Only this constructor makes a separator. It also gets an empty name and a no-op
			// command, so bindings always find a non-null command.
			Init(true, string.Empty, new RelayCommand(param => this.DoNothing()), null, null);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MenuItemViewModel"/> class.
		/// </summary>
		/// <param name="displayName">Display name.</param>
		public MenuItemViewModel(string displayName)
		{
			// An item with just a label still gets a no-op command rather than null, so Command is
			// never null for this overload.
			Init(false, displayName, new RelayCommand(param => this.DoNothing()), null, null);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MenuItemViewModel" /> class.
		/// </summary>
		/// <param name="displayName">The display name.</param>
		/// <param name="command">The command.</param>
		public MenuItemViewModel(string displayName, ICommand command)
		{
			Init(false, displayName, command, null, null);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MenuItemViewModel" /> class.
		/// </summary>
		/// <param name="displayName">The display name.</param>
		/// <param name="command">The command.</param>
		/// <param name="param">The parameter.</param>
		public MenuItemViewModel(string displayName, ICommand command, object param)
		{
			Init(false, displayName, command, param, null);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MenuItemViewModel" /> class.
		/// </summary>
		/// <param name="displayName">Display name.</param>
		/// <param name="command">Command.</param>
		/// <param name="icon">Icon.</param>
		public MenuItemViewModel(string displayName, ICommand command, ImageSource icon)
		{
			// Each item gets its own 16x16 Image element built from the source, because a WPF
			// element can have only one visual parent and so cannot be shared between menu items.
			Image img = ImageConvert.GetImageForSource(icon, 16d, 16d);
			Init(false, displayName, command, null, img);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MenuItemViewModel" /> class.
		/// </summary>
		/// <param name="displayName">Display name.</param>
		/// <param name="command">Command.</param>
		/// <param name="param">Parameter.</param>
		/// <param name="icon">Icon.</param>
		public MenuItemViewModel(string displayName, ICommand command, object param, ImageSource icon)
		{
			Image img = ImageConvert.GetImageForSource(icon, 16d, 16d);
			Init(false, displayName, command, param, img);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MenuItemViewModel" /> class.
		/// </summary>
		/// <param name="displayName">Display name.</param>
		/// <param name="action">Action.</param>
		public MenuItemViewModel(string displayName, System.Action<object> action)
		{
			// CommandParameter stays null for this overload, so the action receives whatever
			// parameter the command is invoked with.
			Init(false, displayName, new RelayCommand(action), null, null);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MenuItemViewModel" /> class.
		/// </summary>
		/// <param name="displayName">Display name.</param>
		/// <param name="action">Action.</param>
		/// <param name="icon">Icon.</param>
		public MenuItemViewModel(string displayName, System.Action<object> action, ImageSource icon)
		{
			Image img = ImageConvert.GetImageForSource(icon, 16d, 16d);
			Init(false, displayName, new RelayCommand(action), null, img);
		}

		/// <summary>
		/// Gets whether this item is a separator.
		/// </summary>
		/// <value>True if this item is a separator and false if it is not.</value>
		public bool IsSeparator
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <value>The display name.</value>
		public string DisplayName
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the command to execute when this item is selected.
		/// </summary>
		/// <value>The command.</value>
		public ICommand Command
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the command parameter.
		/// </summary>
		/// <value>The command parameter.</value>
		public object CommandParameter
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the item icon.
		/// </summary>
		/// <value>The icon.</value>
		public Image Icon
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the child items.
		/// </summary>
		/// <value>The child items.</value>
		public System.Collections.ObjectModel.ReadOnlyCollection<MenuItemViewModel> Items
		{
			// This auto-property raises no change notification, so assign the child items before
			// the view binds; replacing them later is not seen by the view.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is checked.
		/// </summary>
		/// <value><c>true</c> if this instance is checked; otherwise, <c>false</c>.</value>
		public bool IsChecked
		{
			// This raises no change notification, so a later change is not pushed to a bound view.
			get;
			set;
		}

		/// <summary>
		/// Does Nothing.
		/// </summary>
		public void DoNothing()
		{
		}

		/// <summary>
		/// Initializes the specified is separator.
		/// </summary>
		/// <param name="isSeparator">if set to <c>true</c> [is separator].</param>
		/// <param name="displayName">The display name.</param>
		/// <param name="command">The command.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="img">The img.</param>
		private void Init(bool isSeparator, string displayName, ICommand command, object param, Image img)
		{
			// Every constructor funnels through here; the properties have private setters, so an
			// item is fixed once constructed.
			this.IsSeparator = isSeparator;
			this.DisplayName = displayName;
			this.Command = command;
			this.CommandParameter = param;
			this.Icon = img;
		}
	}
}
