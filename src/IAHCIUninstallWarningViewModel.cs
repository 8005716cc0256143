/*
 * Contract for the AHCI uninstall warning page's view model: next and previous navigation
 * commands, its wizard step and change notification.
 */
namespace Bootstrapper.UI.VROC
{
    using System.Windows.Input;
    using System.ComponentModel;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    public interface IAHCIUninstallWarningViewModel : INotifyPropertyChanged
    {
        ICommand NextPage { get; }
        ICommand PreviousPage { get; }
        IWizardStep Step { get; }
    }
}
