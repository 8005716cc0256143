/*
 * Page view models for the VROC wizard. Each passes the bundle, event aggregator, resources and
 * wizard to BaseViewModel. The two option pages keep no state of their own: they read and write
 * their choice straight through to the bundle, cast to IVROCBundle.
 */
namespace Bootstrapper.UI.VROC
{
    using Intel.Deployment.Package;
    using Prism.Events;

    /// <summary>
    /// Shown before the license page when detection found a managed AHCI driver to remove.
    /// </summary>
    public class AHCIUninstallWarningViewModel : BaseViewModel, IAHCIUninstallWarningViewModel
    {
        public AHCIUninstallWarningViewModel(IBundle bundle, IEventAggregator eventAggregator, IResources resources, IWizard wizard)
            : base(bundle, eventAggregator, resources, wizard)
        {
        }

        public IWizardStep Step
        {
            // Files this page under the wizard's Warnings step.
            get { return UISteps.Warnings; }
        }
    }

    public class OOBAgentViewModel : BaseViewModel
    {
        public OOBAgentViewModel(IBundle bundle, IEventAggregator eventAggregator, IResources resources, IWizard wizard)
            : base(bundle, eventAggregator, resources, wizard)
        {
        }

        public bool RunOOBService
        {
            // The cast throws InvalidCastException if the bundle given is not an IVROCBundle.
            // Because the value lives in the bundle, any other page over the same bundle sees the
            // same value.
            get { return ((IVROCBundle)this.Bundle).RunOOBService; }
            set { ((IVROCBundle)this.Bundle).RunOOBService = value; }
        }
    }

    public class RemoveUWPAppViewModel : BaseViewModel
    {
        public RemoveUWPAppViewModel(IBundle bundle, IEventAggregator eventAggregator, IResources resources, IWizard wizard)
            : base(bundle, eventAggregator, resources, wizard)
        {
        }

        public bool RemoveUWPApp
        {
            // The bundle's setter does the work. The tests expect clearing this to set
            // VROC_SuppressGUI to 1, and setting it again to give 0, unless /nogui was passed.
            get { return ((IVROCBundle)this.Bundle).RemoveUWPApp; }
            set { ((IVROCBundle)this.Bundle).RemoveUWPApp = value; }
        }
    }
}
