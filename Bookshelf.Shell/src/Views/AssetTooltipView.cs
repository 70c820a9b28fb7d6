/*
 * A WPF tooltip control that exposes a title and cover image as dependency properties and builds a
 * two-column grid of labelled metadata from an AssetTooltipViewModel. OnDataContextChanged empties
 * the grid, then calls AddDataItem once per non-empty view model field, in a fixed order, so empty
 * fields get no row.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Media;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
	public partial class AssetTooltipView : UserControl
	{
		private static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(AssetTooltipView), new PropertyMetadata());
		private static readonly DependencyProperty CoverProperty = DependencyProperty.Register("Cover", typeof(ImageSource), typeof(AssetTooltipView), new PropertyMetadata());
		
		public AssetTooltipView()
		{
			InitializeComponent();
		}

		public string Title
		{
			get
			{
				return (string)GetValue(TitleProperty);
			}
			set
			{
				SetValue(TitleProperty, value);
			}
		}

		public ImageSource Cover
		{
			get
			{
				return (ImageSource)GetValue(CoverProperty);
			}
			set
			{
				SetValue(CoverProperty, value);
			}
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			AssetTooltipViewModel vm = e.NewValue as AssetTooltipViewModel;
			// Any other data context, null included, returns here and leaves the rows from the
			// previous item on screen.
			if (vm == null)
				return;
			
			// Both children and row definitions are cleared so AddDataItem's row numbering
			// restarts at zero; otherwise new rows would stack under the old ones.
			fInfoGrid.Children.Clear();
			fInfoGrid.RowDefinitions.Clear();
			
			if (!string.IsNullOrEmpty(vm.Author))
				AddDataItem(Properties.Resources.AuthorLabel, vm.Author);
			if (!string.IsNullOrEmpty(vm.CreatedDate))
				AddDataItem(Properties.Resources.CreatedLabel, vm.CreatedDate);
			if (!string.IsNullOrEmpty(vm.Version))
				AddDataItem(Properties.Resources.VersionLabel, vm.Version);
			if (!string.IsNullOrEmpty(vm.Format))
				AddDataItem(Properties.Resources.FormatLabel, vm.Format);
			if (!string.IsNullOrEmpty(vm.CopyLimit))
				AddDataItem(Properties.Resources.CopyLabel, vm.CopyLimit);
			if (!string.IsNullOrEmpty(vm.PrintLimit))
				AddDataItem(Properties.Resources.PrintLabel, vm.PrintLimit);
			if (!string.IsNullOrEmpty(vm.PublicationDate))
				AddDataItem(Properties.Resources.PublicationDateLabel, vm.PublicationDate);
			if (!string.IsNullOrEmpty(vm.VBID))
				AddDataItem(Properties.Resources.VBIDLabel, vm.VBID);
		}

		private void AddDataItem(string inLabel, string inValue)
		{
			// The new row's index equals the row count before adding, so after two items the third
			// label and value land in row 2.
			int currentRowIndex = fInfoGrid.RowDefinitions.Count;
			fInfoGrid.RowDefinitions.Add(new RowDefinition());

			TextBlock label = new TextBlock();
		    label.Padding = new Thickness(3);
			label.Text = inLabel;
			label.HorizontalAlignment = HorizontalAlignment.Right;
			Grid.SetRow(label, currentRowIndex);
			Grid.SetColumn(label, 0);
			fInfoGrid.Children.Add(label);
			
			TextBlock value = new TextBlock();
			value.TextWrapping = TextWrapping.Wrap;
			value.Padding = new Thickness(3);
			value.Text = inValue;
			// The value's automation name carries both label and value, so UI automation clients
			// read it as one phrase, and Focusable lets keyboard focus stop on it.
			AutomationProperties.SetName(value, inLabel + ": " + inValue);
			value.Focusable = true;
			Grid.SetRow(value, currentRowIndex);
			Grid.SetColumn(value, 1);
			fInfoGrid.Children.Add(value);
		}
	}
}
