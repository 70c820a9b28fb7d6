using System.Drawing;
using System.Windows;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
	/// <summary>
	/// AnnotationView.xaml.cs -- implementation of AnnotationView and supporting member classes.
	/// </summary>
	public partial class AnnotationView
	{
		public AnnotationView()
		{
			this.InitializeComponent();
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			var vm = DataContext as AnnotationViewModel;
			// (Because AnnotationViewModel is irretrievably coupled to Note, and we cannot statically barrel them
			// together into a common factory construction/parameter injection call, we allow DataContext to be
			// set after construction and we cannot safely (or consistently) initialize in the constructor.)
			if (vm == null)
				return;

			fTextBox.Focus();
			if (vm.IsOwner)
				// We are not reply, focus upon the output text
				fTextBox.CaretIndex = 0;

			// Attempt to apply saved window rect
			var window = GetWindow(this);
			if (window == null || vm.Annotation == null || !vm.Annotation.HasWindowRect)
				return;

			var rawRect = vm.Annotation.NoteWindowRect();
			var screenRect = System.Windows.Forms.SystemInformation.WorkingArea;

			// Reposition if some portion of the window is visible
			const int minVisible = 20;
			if (rawRect.Left + rawRect.Width > minVisible &&
				rawRect.Left + minVisible < screenRect.Width &&
				rawRect.Top + rawRect.Height > minVisible &&
				rawRect.Top + minVisible < screenRect.Height)
			{
				window.Left = rawRect.Left;
				window.Top = rawRect.Top;
			}
			// Attempt to settle for width and height - but don't get too out of hand in unreasonable circumstances
			Width = System.Math.Min(rawRect.Width, screenRect.Width);
			Height = System.Math.Min(rawRect.Height, screenRect.Height);
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			var vm = DataContext as AnnotationViewModel;
			if (vm == null || vm.Annotation == null || !vm.Annotation.MarkerValid)
				return;

			// Save window rect
			var window = GetWindow(this);
			if (window == null)
				return;

			var rawRect = new Rectangle((int)window.Left, (int)window.Top, (int)ActualWidth, (int)ActualHeight);
			vm.Annotation.SetNoteWindowRect(rawRect);
		}

		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
			((AnnotationViewModel)DataContext).Cancel();
		}

		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The note box hands its text over when it loses the focus, which closing the window does not always do.
			fTextBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateSource();
		}
	}
}
