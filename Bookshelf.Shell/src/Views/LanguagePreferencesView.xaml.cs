/*
 * Hosts the language preferences panel, whose layout lives in its XAML, and gives it a UI
 * Automation peer that reports a fixed class name and a Pane control type.
 */
namespace Bookshelf.Shell.Views
{
  using System.Windows.Automation.Peers;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for LanguagePreferencesView.xaml
  /// </summary>
  public partial class LanguagePreferencesView : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the LanguagePreferencesView class.
    /// </summary>
    public LanguagePreferencesView()
    {
      this.InitializeComponent();
    }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
      return new LanguagePreferencesViewAutomationPeer(this);
    }
  }

  public class LanguagePreferencesViewAutomationPeer : FrameworkElementAutomationPeer
  {
    public LanguagePreferencesViewAutomationPeer(LanguagePreferencesView control)
      : base(control)
    { }

    protected override string GetClassNameCore()
    {
      return "LanguagePreferencesView";
    }

    protected override AutomationControlType GetAutomationControlTypeCore()
    {
      return AutomationControlType.Pane;
    }

    /// <summary>
    /// With both checks false, the pane itself is left out of the control and content views, while
    /// its children can still appear.
    /// </summary>
    protected override bool IsContentElementCore()
    {
      return false;
    }

    protected override bool IsControlElementCore()
    {
      return false;
    }
  }
}
