using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Bookshelf.Shell.Browser
{
    /// <summary>The cursors the IE browser shows over a page.</summary>
    public enum CursorType
    {
        Auto,
        None,
        OpenHand,
        GrabHand
    }

    /// <summary>
    /// The object the pages shown by Internet Explorer reach as window.external: it hands each page or frame its script
    /// bridge, and shows the browser's cursor over every page that has one.
    /// </summary>
    [ComVisible(true)]
    public class EPUBScriptHelper
    {
        private readonly Dictionary<string, IEScriptBridge> fBridges;

        public EPUBScriptHelper()
        {
            fBridges = new Dictionary<string, IEScriptBridge>();
        }

        public void AddBridge(string identifier, IEScriptBridge bridge)
        {
            fBridges[identifier] = bridge;
        }

        /// <summary>Called by the page: the bridge of the frame named identifier (empty for the page itself), or null.</summary>
        public IEScriptBridge GetBridge(string identifier)
        {
            IEScriptBridge bridge;
            return fBridges.TryGetValue(identifier ?? string.Empty, out bridge) ? bridge : null;
        }

        public void SetCursor(CursorType type)
        {
            ShowCursor(type == CursorType.None ? "none" : "auto");
        }

        public void SetCustomCursor(string url)
        {
            ShowCursor("url(" + url + "), auto");
        }

        private void ShowCursor(string cssCursor)
        {
            foreach (IEScriptBridge bridge in fBridges.Values)
            {
                bridge.SetCursor(cssCursor);
            }
        }
    }
}
