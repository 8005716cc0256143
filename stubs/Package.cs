// Stand-in for the deployment framework's bundle model, Burn's variable store, strings, view-model base
// and wizard (Intel.Deployment.Package), which no registry serves. Burn itself is played by example/.
namespace Intel.Deployment.Package
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows.Input;
    using Bootstrapper.UI;
    using Core;
    using Intel.Deployment.Unity;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using Prism.Events;

    public enum BundleAction
    {
        Install,
        Modify,
        Repair,
        Uninstall,
    }

    [Flags]
    public enum BundleActionBehavior
    {
        Install = 1,
        RepairRemove = 2,
        Uninstall = 4,
    }

    public static class BundleActionExtensions
    {
        /// <summary>Modify and Repair are repair/remove; Install and Uninstall are their own.</summary>
        public static bool HasBehavior(this BundleAction action, BundleActionBehavior behavior)
        {
            var own = action == BundleAction.Install ? BundleActionBehavior.Install
                : action == BundleAction.Uninstall ? BundleActionBehavior.Uninstall : BundleActionBehavior.RepairRemove;
            return (own & behavior) != 0;
        }
    }

    public interface IBundle
    {
        BundleAction Action { get; }
    }

    /// <summary>Burn's variable store. An unset boolean is null.</summary>
    public interface IEngine
    {
        string GetStringVariable(string name);

        void SetStringVariable(string name, string value);

        bool? GetBooleanVariable(string name);

        void SetBooleanVariable(string name, bool value);

        bool EvaluateCondition(string condition);
    }

    public class BurnEngine : IEngine
    {
        public BurnEngine()
        {
            this.SetStringVariable("VersionNT", "v" + Machine.OSVersion.ToString(2));
        }

        public SortedDictionary<string, string> Variables { get; } = new SortedDictionary<string, string>(StringComparer.Ordinal);

        public string GetStringVariable(string name) => this.Variables.TryGetValue(name, out var value) ? value : null;

        public void SetStringVariable(string name, string value) => this.Variables[name] = value;

        public bool? GetBooleanVariable(string name)
        {
            var value = this.GetStringVariable(name);
            return value == null ? (bool?)null : value != "0";
        }

        public void SetBooleanVariable(string name, bool value) => this.SetStringVariable(name, value ? "1" : "0");

        /// <summary>Evaluates "Variable operator version", such as "VersionNT > v6.1".</summary>
        public bool EvaluateCondition(string condition)
        {
            // Only a three-token "Variable operator version" comparison split on single spaces is
            // handled here, and any other operator throws NotSupportedException. Burn's own
            // conditions also take AND, OR, NOT, strings and numbers.
            var parts = condition.Split(' ');
            var order = Version.Parse(this.GetStringVariable(parts[0]).TrimStart('v')).CompareTo(Version.Parse(parts[2].TrimStart('v')));
            switch (parts[1])
            {
                case ">": return order > 0;
                case ">=": return order >= 0;
                case "<": return order < 0;
                case "<=": return order <= 0;
                case "=": return order == 0;
                case "<>": return order != 0;
                default: throw new NotSupportedException(condition);
            }
        }
    }

    public abstract class Bundle : IBundle, IUnityImplementation, INotifyPropertyChanged
    {
        private IUnityContainer unityContainer;
        private IEngine engine;
        private Command command;

        public event PropertyChangedEventHandler PropertyChanged;

        public BundleAction Action => (BundleAction)Enum.Parse(typeof(BundleAction), this.command.Action.ToString());

        public bool ShowUI => this.command.Display == Display.Full || this.command.Display == Display.Passive;

        public Version Version => Version.Parse(this.engine.GetStringVariable("WixBundleVersion"));

        /// <summary>The version of the related bundle the host reports in RelatedBundleVersion; null when none.</summary>
        public Version InstalledVersion => this.engine.GetStringVariable("RelatedBundleVersion") is string version ? Version.Parse(version) : null;

        public bool IsAlreadyInstalled => this.engine.GetBooleanVariable("WixBundleInstalled") == true;

        public Restart Restart { get; set; }

        /// <summary>The errors raised, which the host prints.</summary>
        public List<int> Errors { get; } = new List<int>();

        public virtual void RegisterUnityTypes(IUnityContainer unityContainer)
        {
            this.unityContainer = unityContainer;
            unityContainer.RegisterInstance<IBundle>(this);
        }

        public virtual void Initialize()
        {
            this.engine = this.unityContainer.Resolve<IEngine>();
            this.command = this.unityContainer.Resolve<Command>();
            this.Restart = this.command.Restart;
        }

        /// <summary>Called by the host when detection is complete.</summary>
        public void DetectComplete(int status) => this.OnDetectComplete(status);

        public void SetBoolean(string name, bool value) => this.engine.SetBooleanVariable(name, value);

        public bool Evaluate(string condition) => this.engine.EvaluateCondition(condition);

        /// <summary>The values of Name1, Name2, ... up to the first unset one.</summary>
        public List<string> GetStringIndexedList(string name)
        {
            var list = new List<string>();
            for (var i = 1; this.engine.GetStringVariable(name + i) is string value; i++)
            {
                list.Add(value);
            }

            return list;
        }

        public void RaiseError(int error)
        {
            this.Errors.Add(error);
            Log.WriteLine("Error " + error);
        }

        protected virtual void OnDetectComplete(int status) => Log.WriteLine("Detection complete: " + status);

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                this.RaisePropertyChanged(propertyName);
            }
        }

        protected void RaisePropertyChanged(string propertyName) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public interface IResources
    {
        string GetString(string key);
    }

    /// <summary>Strings by key; the framework's own set is empty here.</summary>
    public class UIResources : IResources
    {
        public UIResources(IBundle bundle)
        {
        }

        public static UIResources Instance { get; set; }

        public string GetString(string key) => this.GetStringFromResourceManager(key);

        protected virtual string GetStringFromResourceManager(string key) => null;
    }

    public interface IWizard
    {
        void Next();

        void Back();
    }

    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        protected BaseViewModel(IBundle bundle, IEventAggregator eventAggregator, IResources resources, IWizard wizard)
        {
            this.Bundle = bundle;
            this.Resources = resources;
            this.NextPage = new WizardCommand(wizard.Next);
            this.PreviousPage = new WizardCommand(wizard.Back);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IBundle Bundle { get; }

        public IResources Resources { get; }

        public ICommand NextPage { get; }

        public ICommand PreviousPage { get; }

        private class WizardCommand : ICommand
        {
            private readonly System.Action move;

            public WizardCommand(System.Action move)
            {
                this.move = move;
            }

            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter) => this.move();
        }
    }

    /// <summary>The framework's license page.</summary>
    public class LicenseView
    {
    }

    /// <summary>The framework's confirmation page.</summary>
    public class ConfirmationView
    {
    }

    /// <summary>
    /// Pages by view type, each made by its factory when it is shown. Install flow: License, then
    /// Confirmation; uninstall flow: Confirmation.
    /// </summary>
    public class Wizard : IWizard, IUnityImplementation
    {
        private readonly List<KeyValuePair<Type, Func<object>>> pages = new List<KeyValuePair<Type, Func<object>>>();
        private IUnityContainer container;
        private int index;

        public IBundle Bundle { get; private set; }

        public IEventAggregator EventAggregator { get; } = new EventAggregator();

        public IList<IWizardStep> Steps { get; } = new List<IWizardStep>();

        public object CurrentPage => this.pages[this.index].Value();

        public virtual void RegisterUnityTypes(IUnityContainer unityContainer) => this.container = unityContainer;

        public virtual void Initialize() => this.Bundle = this.container.Resolve<IBundle>();

        /// <summary>Loads the flow of the bundle's action; the host calls it once detection is done.</summary>
        public void LoadFlow()
        {
            if (this.Bundle.Action == BundleAction.Uninstall)
            {
                this.LoadUninstallFlow();
            }
            else
            {
                this.LoadInstallFlow();
            }
        }

        public void InsertPage<TView>(Type before, Func<TView> create) =>
            this.pages.Insert(this.pages.FindIndex(page => page.Key == before), new KeyValuePair<Type, Func<object>>(typeof(TView), () => create()));

        public void Next() => this.index = Math.Min(this.index + 1, this.pages.Count - 1);

        public void Back() => this.index = Math.Max(this.index - 1, 0);

        protected virtual void LoadInstallFlow()
        {
            this.AddPage<LicenseView>();
            this.AddPage<ConfirmationView>();
        }

        protected virtual void LoadUninstallFlow() => this.AddPage<ConfirmationView>();

        private void AddPage<TView>()
            where TView : new() => this.pages.Add(new KeyValuePair<Type, Func<object>>(typeof(TView), () => new TView()));
    }
}
