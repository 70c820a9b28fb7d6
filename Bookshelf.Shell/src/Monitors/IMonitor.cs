/*
 * Gives each monitor a single Cleanup method for its owner to call.
 */
namespace Bookshelf.Shell.Monitors
{
    public interface IMonitor
    {
        void Cleanup();
    }
}
