// Stand-in for the deployment framework's container, command-line and wizard-step parts, and for
// Prism's event aggregator; none is served by a registry. The container hands on to Unity.Container.
namespace Intel.Deployment.Unity
{
    using System;
    using global::Unity;

    public interface IUnityContainer
    {
        void RegisterInstance<T>(T instance);

        /// <summary>The instance is made once, on the first Resolve.</summary>
        void RegisterInstance<T>(Func<T> create);

        T Resolve<T>();
    }

    public interface IUnityImplementation
    {
        void RegisterUnityTypes(IUnityContainer unityContainer);

        void Initialize();
    }

    public class Container : IUnityContainer
    {
        private readonly global::Unity.IUnityContainer unity = new UnityContainer();

        public void RegisterInstance<T>(T instance) => this.unity.RegisterInstance(instance);

        public void RegisterInstance<T>(Func<T> create) => this.unity.RegisterFactory<T>(c => create(), FactoryLifetime.Singleton);

        public T Resolve<T>() => this.unity.Resolve<T>();
    }
}

namespace Intel.Deployment.CommandLine
{
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class OptionAttribute : Attribute
    {
        public string Long { get; set; }

        public char Short { get; set; }

        public bool FlagValue { get; set; } = true;
    }
}

namespace Intel.Deployment.Framework
{
    using System;
    using System.Linq;
    using Intel.Deployment.CommandLine;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    public interface ICommandSettings
    {
    }

    /// <summary>
    /// Sets each [Option] property to its FlagValue when /long, -long or -s is on Burn's command line.
    /// </summary>
    public class CommandSettings : ICommandSettings
    {
        public CommandSettings(Command burnCommand)
        {
            var args = (burnCommand.CommandLine ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var property in this.GetType().GetProperties())
            {
                var option = (OptionAttribute)Attribute.GetCustomAttribute(property, typeof(OptionAttribute));
                if (option != null && args.Any(arg => arg.Equals("/" + option.Long, StringComparison.OrdinalIgnoreCase) || arg.Equals("-" + option.Long, StringComparison.OrdinalIgnoreCase) || arg == "-" + option.Short))
                {
                    property.SetValue(this, option.FlagValue);
                }
            }
        }
    }
}

namespace Prism.Events
{
    public interface IEventAggregator
    {
    }

    public class EventAggregator : IEventAggregator
    {
    }
}

namespace Bootstrapper.UI
{
    public interface IWizardStep
    {
        string Name { get; }
    }

    public static class UISteps
    {
        public static IWizardStep Warnings { get; } = new Step { Name = "Warnings" };

        private class Step : IWizardStep
        {
            public string Name { get; set; }
        }
    }
}

namespace Bootstrapper.UI.Helpers
{
    using Intel.Deployment.Package;

    public static class BundleActionText
    {
        /// <summary>The resource string named by the prefix and the bundle's action.</summary>
        public static string ActionText(IBundle bundle, IResources resources, string prefix) => resources.GetString(prefix + bundle.Action);
    }
}
