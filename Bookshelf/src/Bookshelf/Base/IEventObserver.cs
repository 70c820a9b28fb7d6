namespace Bookshelf.Base
{
    public interface IEventObserver
    {
    }
}
