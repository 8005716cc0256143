/*
 * Contract for a warning page's view model: navigation commands, its wizard step and the warning
 * text.
 */
namespace Bootstrapper.UI.VROC
{
    using System.ComponentModel;
    using System.Windows.Input;

    public interface IWarningViewModel : INotifyPropertyChanged
    {
        ICommand NextPage { get; }
        ICommand PreviousPage { get; }
        IWizardStep Step { get; }
        string Warning { get; }
    }
}
