/*
 * Adds VROC pages to the installer wizard. WarningViewModel exposes warning text chosen by the
 * bundle action. VROCWizard registers VROCResources as IResources and inserts pages into the
 * install and uninstall flows. The AHCI and UWP pages are added only when detection set the
 * matching bundle flags.
 */
namespace Bootstrapper.UI.VROC
{
    using System.Runtime.CompilerServices;
    using Intel.Deployment.Package;
    using Intel.Deployment.Unity;
    using Prism.Events;

    public class WarningViewModel : BaseViewModel, IWarningViewModel
    {
        public WarningViewModel(IBundle bundle, IEventAggregator eventAggregator, IResources resources, IWizard wizard)
            : base(bundle, eventAggregator, resources, wizard)
        {
        }

        public virtual IWizardStep Step
        {
            get { return UISteps.Warnings; }
        }

        public string Warning
        {
            // The text is looked up by the bundle's action under keys prefixed with Warning_.
            get { return Helpers.BundleActionText.ActionText(this.Bundle, this.Resources, "Warning_"); }
        }
    }

    public class VROCWizard : Wizard
    {
        private IUnityContainer unityContainer;

        public override void RegisterUnityTypes(IUnityContainer unityContainer)
        {
            base.RegisterUnityTypes(unityContainer);
            this.unityContainer = unityContainer;
            // Runs before the flows are loaded, which resolve IResources and IBundle from this
            // stored container.
            unityContainer.RegisterInstance<IResources>(new VROCResources(unityContainer.Resolve<IBundle>()));
        }

        protected override void LoadInstallFlow()
        {
            base.LoadInstallFlow();

            var resources = this.unityContainer.Resolve<IResources>();
            // The warning page is inserted ahead of the license page and shares the resolved
            // resources with the other pages.
            this.InsertPage<WarningView>(typeof(LicenseView), () => new WarningView { DataContext = new WarningViewModel(this.Bundle, this.EventAggregator, resources, this) });

            // The as cast requires the registered bundle to implement IVROCBundle. The flags read
            // below are those set during detection.
            var vrocBundle = this.unityContainer.Resolve<IBundle>() as IVROCBundle;
            if (vrocBundle.WillRemoveAHCI)
            {
                this.InsertPage<AHCIUninstallWarningView>(typeof(LicenseView), () => new AHCIUninstallWarningView { DataContext = new AHCIUninstallWarningViewModel(this.Bundle, this.EventAggregator, resources, this) });
            }

            // The OOB agent page is always added, ahead of the confirmation page. The UWP removal
            // page is added there only when an app was detected.
            this.InsertPage<OOBAgentView>(typeof(ConfirmationView), () => new OOBAgentView { DataContext = new OOBAgentViewModel(this.Bundle, this.EventAggregator, resources, this) });

            if (vrocBundle.UWPAppDetected)
            {
                this.InsertPage<RemoveUWPAppView>(typeof(ConfirmationView), () => new RemoveUWPAppView { DataContext = new RemoveUWPAppViewModel(this.Bundle, this.EventAggregator, resources, this) });
            }
        }

        protected override void LoadUninstallFlow()
        {
            base.LoadUninstallFlow();

            // The Warnings step is placed first in the step list, and its page goes ahead of the
            // confirmation page.
            this.Steps.Insert(0, UISteps.Warnings);
            this.InsertPage<WarningView>(typeof(ConfirmationView), () => new WarningView { DataContext = new WarningViewModel(this.Bundle, this.EventAggregator, this.unityContainer.Resolve<IResources>(), this) });
        }
    }
}
