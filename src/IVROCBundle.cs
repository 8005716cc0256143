/*
 * Extends the bundle contract with flags the VROC UI binds to: UWP app detection and removal,
 * running the OOB service, a suppressed GUI and AHCI removal.
 */
namespace Bootstrapper.UI.VROC
{
    using System.ComponentModel;
    using Core.Extraction;
    using Intel.Deployment.Package;
    using Intel.Deployment.Unity;

    public interface IVROCBundle : IBundle, IUnityImplementation, INotifyPropertyChanged
    {
        bool UWPAppDetected { get; }
        bool RemoveUWPApp { get; set; }
        bool RunOOBService { get; set; }
        bool SuppressGUI { get; }
        bool WillRemoveAHCI { get; }
    }
}
