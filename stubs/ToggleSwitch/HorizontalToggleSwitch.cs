// Stand-in for ToggleSwitch (not served by any registry): the members this product calls, written from its callers.
using System.Windows.Controls.Primitives;

namespace ToggleSwitch
{
    /// <summary>A switch that is on or off: a plain toggle button.</summary>
    public class HorizontalToggleSwitch : ToggleButton
    {
    }
}
