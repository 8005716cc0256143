/*
 * Supplies UI strings from this assembly's resources, falls back to the base lookup for missing
 * keys, and becomes the shared UIResources instance when constructed.
 */
namespace Bootstrapper.UI.VROC
{
    using System.Windows;
    using Intel.Deployment.Package;

    public class VROCResources : UIResources
    {
        public VROCResources(IBundle bundle)
            : base(bundle)
        {
            UIResources.Instance = this;
        }

        protected override string GetStringFromResourceManager(string key)
        {
            return Resource.ResourceManager.GetString(key) ?? base.GetStringFromResourceManager(key);
        }
    }
}
