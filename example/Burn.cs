// Stand-in for WiX Burn, the host that loads the plug-in: it reads Burn's own switches into a Command,
// NAME=VALUE arguments into engine variables and hands the rest on as the command line; it registers
// and initializes the bundle and the wizard, reports detection complete and prints what they set.
namespace Bootstrapper.UI.VROC.Example
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Core.Extraction;
    using Intel.Deployment.Package;
    using Intel.Deployment.Unity;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    public class Burn
    {
        public readonly IUnityContainer Container = new Container();
        public readonly BurnEngine Engine = new BurnEngine();
        public readonly VROCBundle Bundle = new VROCBundle();
        public readonly VROCWizard Wizard = new VROCWizard();

        public Burn(params string[] args)
        {
            // Command's fields are private: Burn fills them, so they are set as it does.
            object command = new Command();
            Set(command, "action", LaunchAction.Install);
            Set(command, "display", Display.Full);
            Set(command, "restart", Restart.Prompt);
            this.Engine.SetStringVariable("WixBundleVersion", typeof(Burn).Assembly.GetName().Version.ToString());
            var commandLine = new List<string>();
            foreach (var arg in args)
            {
                var name = arg.TrimStart('/', '-').ToLowerInvariant();
                if (name == "uninstall" || name == "repair" || name == "modify")
                {
                    Set(command, "action", Enum.Parse(typeof(LaunchAction), name, true));
                }
                else if (name == "quiet" || name == "passive")
                {
                    Set(command, "display", name == "quiet" ? Display.None : Display.Passive);
                }
                else if (arg.Contains("="))
                {
                    this.Engine.SetStringVariable(arg.Substring(0, arg.IndexOf('=')), arg.Substring(arg.IndexOf('=') + 1));
                }
                else
                {
                    commandLine.Add(arg);
                }
            }

            Set(command, "wzCommandLine", string.Join(" ", commandLine));
            this.Container.RegisterInstance((Command)command);
            this.Container.RegisterInstance<IEngine>(this.Engine);
            this.Container.RegisterInstance<IExtractionEngine>(new ExtractionEngine());
            this.Bundle.RegisterUnityTypes(this.Container);
            this.Wizard.RegisterUnityTypes(this.Container);
            this.Bundle.Initialize();
            this.Wizard.Initialize();
            this.Bundle.DetectComplete(0);

            // With its full UI Burn shows the wizard, whose pages are WPF views: Mono has no WPF.
            if (((Command)command).Display == Display.Full && Type.GetType("System.Windows.Window, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") != null)
            {
                this.Wizard.LoadFlow();
            }
        }

        /// <summary>The warning page's text for the bundle's action.</summary>
        public string Warning => new WarningViewModel(this.Bundle, this.Wizard.EventAggregator, this.Container.Resolve<IResources>(), this.Wizard).Warning;

        public static void Main(string[] args)
        {
            var burn = new Burn(args);
            burn.Bundle.Errors.ForEach(error => Console.WriteLine("Error=" + error));
            Console.WriteLine("Restart=" + burn.Bundle.Restart);
            Console.WriteLine("WillRemoveAHCI=" + burn.Bundle.WillRemoveAHCI);
            Console.WriteLine("UWPAppDetected=" + burn.Bundle.UWPAppDetected);
            Console.WriteLine("Warning=" + burn.Warning);
            foreach (var variable in burn.Engine.Variables)
            {
                Console.WriteLine(variable.Key + "=" + variable.Value);
            }
        }

        private static void Set(object command, string field, object value) =>
            typeof(Command).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, value);
    }
}
