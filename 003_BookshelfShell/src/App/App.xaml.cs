using System.Windows;

namespace Bookshelf.Shell.App
{
    public partial class App : Application
    {
    }
}
