// Stand-in for the mshtml interop interfaces (Microsoft.mshtml): the members this product calls.
namespace mshtml
{
    public interface IHTMLDocument
    {
        object Script { get; }
    }

    public interface IHTMLDocument2 : IHTMLDocument
    {
        string title { get; }
        string readyState { get; }
        string url { get; }
    }

    public interface HTMLDocument
    {
        IHTMLWindow2 parentWindow { get; }
        FramesCollection frames { get; }
    }

    public interface FramesCollection
    {
        int length { get; }
        object item(ref object pvarIndex);
    }

    public interface IHTMLWindow2
    {
        IHTMLDocument2 document { get; }
    }

    public interface HTMLWindow2
    {
        void scrollBy(int x, int y);
    }

    public interface IHTMLWindow4
    {
        IHTMLFrameBase frameElement { get; }
    }

    public interface IHTMLFrameBase
    {
        string name { get; }
    }

    public interface IHTMLEventObj
    {
    }

    public interface IHTMLEventObj4
    {
        int wheelDelta { get; }
    }
}
