namespace Bookshelf.Shell.ViewModels
{
	using System.Collections.Generic;
	using System.Windows.Documents;
	using System.Windows.Media;
	using Bookshelf.Core.Interfaces;
	using Caliburn.Micro;

	/// <summary>
	/// Basic message view model.
	/// </summary>
	public class MessageViewModel : Screen, IMessageViewModel
	{
		private readonly IResources fRes;
		private readonly IBrand fBrand;

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageViewModel" /> class.
		/// </summary>
		/// <param name="brand">brand listing details.</param>
		/// <param name="res">The res.</param>
		/// <param name="imageResource">The image resource.</param>
		public MessageViewModel(IBrand brand, IResources res, ImageResource imageResource)
		{
			this.fBrand = brand;
			this.fRes = res;
			// The dialog starts with the 48px app icon and the brand name as its alt text, so
			// HasImage is true unless a caller clears Image.
			this.Image = imageResource.AppIcon48;
			this.ImageAltText = brand.BrandName;
			// Both buttons are visible by default. Setting either text to null or empty hides that
			// button (see HasAcceptButton and HasCancelButton).
			this.AcceptText = Properties.Resources.OK;
			this.CancelText = Properties.Resources.Cancel;
			// Created here and never replaced, so HasDescriptionLinks can read Count without a
			// null check. Callers add to this list rather than assigning a new one.
			this.DescriptionLinks = new List<Hyperlink>();
			// false means unchecked; null would show the checkbox as indeterminate.
			this.CheckboxValue = false;
			// The title is filled in when the view attaches, not here, so callers can set
			// DisplayName after construction and keep it.
			this.ViewAttached += OnViewAttached;
		}

		/// <summary>
		/// Update title to include the brand name
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ViewAttachedEventArgs"/> instance containing the event data.</param>
		private void OnViewAttached(object sender, ViewAttachedEventArgs e)
		{
			// A whitespace-only title counts as blank and is replaced by the brand name.
			if (string.IsNullOrWhiteSpace(DisplayName))
			{
				DisplayName = this.fBrand.BrandName;
			}
		}

		/// <summary>
		/// Gets or sets the instruction. The primary instruction contains directions you want the user to 
		/// perform to complete the action. For example, in the reboot message box you would tell the 
		/// user to shut down and restart the computer in the primary instruction: “Restart the computer to complete installation”.
		/// </summary>
		/// <value>The instruction.</value>
		public string Instruction
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the description. The description text explains the underlying issue that has 
		/// resulted in the call for action. A good description succinctly states the reason for the alert. 
		/// An example description is: “Changes to synchronization restrictions will not take effect until 
		/// you restart the computer.” Always include a description where possible.
		/// </summary>
		/// <value>The description.</value>
		public string Description
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the cancel text.
		/// </summary>
		/// <value>The cancel text.</value>
		public string CancelText
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the accept text.
		/// </summary>
		/// <value>The accept text.</value>
		public string AcceptText
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the checkbox text.
		/// </summary>
		/// <value>The checkbox text.</value>
		public string CheckboxText
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the default state of a checkbox control. ("true" = checked, "false" = unchecked, "null" = indeterminate)
		/// </summary>
		/// <value>The state of the checkbox</value>
		public bool? CheckboxValue
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the image source.
		/// </summary>
		/// <value>The image source.</value>
		public ImageSource Image
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the image alt text for accessibility.
		/// </summary>
		/// <value>The image alt text.</value>
		public string ImageAltText
		{
			get;
			set;
		}

		/// <summary>
		/// Gets a list of links which will be added to the description text.
		/// </summary>
		/// <value>The description links.</value>
		public List<Hyperlink> DescriptionLinks
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the title for automation.
		/// </summary>
		/// <value>The automation title.</value>
		public string AutomationTitle
		{
			get
			{
				// No title gives an empty automation title. Otherwise the "DialogTitle" resource
				// is used as a format string, with the display name as {0}.
				if (string.IsNullOrEmpty(this.DisplayName))
				{
					return string.Empty;
				}

				return string.Format(fRes.GetString("DialogTitle"), this.DisplayName);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has instruction.
		/// </summary>
		/// <value>True if it has instruction, false if not.</value>
		public bool HasInstruction
		{
			// None of these Has* values, nor the properties they read, raise change notifications;
			// set the text before the view binds.
			get { return !string.IsNullOrEmpty(this.Instruction); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has description.
		/// </summary>
		/// <value>True if it has description, false if not.</value>
		public bool HasDescription
		{
			get { return !string.IsNullOrEmpty(this.Description); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has description links.
		/// </summary>
		/// <value>True if it has description links, false if not.</value>
		public bool HasDescriptionLinks
		{
			get { return this.DescriptionLinks.Count > 0; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has checkbox.
		/// </summary>
		/// <value>True if it has checkbox, false if not.</value>
		public bool HasCheckbox
		{
			get { return !string.IsNullOrEmpty(this.CheckboxText); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has accept button.
		/// </summary>
		/// <value>True if it has accept button, false if not.</value>
		public bool HasAcceptButton
		{
			get { return !string.IsNullOrEmpty(this.AcceptText); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has cancel button.
		/// </summary>
		/// <value>True if it has cancel button, false if not.</value>
		public bool HasCancelButton
		{
			get { return !string.IsNullOrEmpty(this.CancelText); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance has image.
		/// </summary>
		/// <value>True if it has an image, false if not.</value>
		public bool HasImage
		{
			get { return this.Image != null; }
		}

		/// <summary>
		/// Accepts this instance.
		/// </summary>
		public void Accept()
		{
			try
			{
				// true is passed as the dialog result. If the screen cannot be closed where it is
				// hosted, the NotSupportedException is swallowed and Accept does nothing.
				TryClose(true);
			}
			catch (System.NotSupportedException)
			{
			}
		}

		/// <summary>
		/// Bridge to access protected IsInitialized property for unit tests
		/// </summary>
		bool IMessageViewModel.IsInitialized
		{
			get
			{
				// The explicit interface member exposes the protected IsInitialized without making
				// it public on the class.
				return this.IsInitialized;
			}
		}
	}
}
