namespace Bookshelf.Shell.Views
{
    public partial class HighlighterListView
    {
        public HighlighterListView()
        {
            InitializeComponent();
        }
    }
}
