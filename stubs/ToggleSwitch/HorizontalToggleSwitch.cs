// Stand-in for ToggleSwitch: the members this product calls.
using System.Windows.Controls.Primitives;

namespace ToggleSwitch
{
    /// <summary>A switch that is on or off: a plain toggle button.</summary>
    public class HorizontalToggleSwitch : ToggleButton
    {
    }
}
