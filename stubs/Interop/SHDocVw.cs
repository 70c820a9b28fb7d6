// Stand-in for the SHDocVw interop types (Microsoft Internet Controls) that the product does not declare itself.
namespace SHDocVw
{
    public delegate void DWebBrowserEvents2_NewWindow2EventHandler(ref object ppDisp, ref bool Cancel);

    public delegate void DWebBrowserEvents_NewWindowEventHandler(string URL, int Flags, string TargetFrameName, ref object PostData,
        string Headers, ref bool Processed);

    public interface DWebBrowserEvents_Event
    {
        event DWebBrowserEvents_NewWindowEventHandler NewWindow;
    }
}
