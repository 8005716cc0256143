/*
 * Code-behind for four WPF pages. Each constructor only calls InitializeComponent, which builds
 * the control from its XAML, so the pages' behaviour lives in their view models and markup.
 */
namespace Bootstrapper.UI.VROC
{
    using System.Windows.Controls;

    public partial class WarningView : UserControl
    {
        public WarningView()
        {
            this.InitializeComponent();
        }
    }

    public partial class AHCIUninstallWarningView : UserControl
    {
        public AHCIUninstallWarningView()
        {
            this.InitializeComponent();
        }
    }

    public partial class OOBAgentView : UserControl
    {
        public OOBAgentView()
        {
            this.InitializeComponent();
        }
    }

    public partial class RemoveUWPAppView : UserControl
    {
        public RemoveUWPAppView()
        {
            this.InitializeComponent();
        }
    }
}
