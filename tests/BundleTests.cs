/*
 * Checks what the VROC bundle and its pages leave behind after a run of the example Burn: engine
 * variables, errors, restart mode, detected flags and warning text. Start writes the machine
 * files, points STUB_MACHINE at them and builds a Burn, whose constructor already registers,
 * initializes and reports detection complete. Each assertion then reads Burn.Engine variables or
 * Bundle properties. The page tests build view models over a finished Burn's bundle and wizard.
 */
namespace Bootstrapper.UI.VROC.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Bootstrapper.UI.VROC.Example;
    using Intel.Deployment.Package;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using Xunit;

    /// <summary>
    /// Each test runs the example's Burn on a machine folder of its own: Windows 10 build 19041 with
    /// the VMD controller present and a payload iavroc.inf for it, changed by the files given.
    /// </summary>
    public class BundleTests
    {
        /// <summary>
        /// The ID in the default hardware.txt, and the one the default payload INF lists.
        /// </summary>
        private const string Vmd = @"PCI\VEN_8086&DEV_A77F&CC_0104";
        private const string VmdKey = "DEVICEDRIVERSETUPBEHAVIOR.iavroc.inf.AC466FD1";
        /// <summary>
        /// No file changes: the default machine as it is.
        /// </summary>
        private static readonly string[] Plain = new string[0];

        [Fact]
        public void CommandLineOptionsSetTheVariablesAndRestart()
        {
            // /quiet makes Burn set Display.None. The test expects restart to become Never, with
            // VROC_SuppressDrivers unset and the other two flags at 0.
            var none = Start(Plain, "/quiet");
            Assert.Null(Variable(none, "VROC_SuppressDrivers"));
            Assert.Equal("0", Variable(none, "VROC_SuppressGUI"));
            Assert.Equal("0", Variable(none, "VROC_RunOOBService"));
            Assert.Equal(Restart.Never, none.Bundle.Restart);

            // Burn does not consume these arguments, so they reach the command line as given.
            // "-NOGUI" tests the case-insensitive long form, and "-b" tests the one-letter form,
            // which CommandSettings compares case-sensitively.
            var all = Start(Plain, "/quiet", "/nodrv", "-NOGUI", "-b", "/runservice");
            Assert.Equal("1", Variable(all, "VROC_SuppressDrivers"));
            Assert.Equal("1", Variable(all, "VROC_SuppressGUI"));
            Assert.Equal("1", Variable(all, "VROC_RunOOBService"));
            Assert.Equal(Restart.Automatic, all.Bundle.Restart);

            // /passive keeps the Prompt that Burn starts with; /automaticrestart alone gives
            // Automatic.
            Assert.Equal(Restart.Prompt, Start(Plain, "/passive").Bundle.Restart);
            Assert.Equal(Restart.Automatic, Start(Plain, "/automaticrestart").Bundle.Restart);
        }

        [Fact]
        public void ManagedAhciInTheDriverStoreIsRemovedWhenItsHardwareIsPresent()
        {
            // An upper-case IAAHCIB.INF listing the present VMD ID is expected to be removed.
            Assert.True(Start(new[] { "DriverStore/a/IAAHCIB.INF", Inf(Vmd) }).Bundle.WillRemoveAHCI);
            // iaahci.inf is expected to stay, because its hardware ID is not in hardware.txt.
            Assert.False(Start(new[] { "DriverStore/a/iaahci.inf", Inf(@"PCI\VEN_8086&DEV_0000") }).Bundle.WillRemoveAHCI);
            // iastore.inf is expected to stay even though it lists the present ID, so the INF name
            // matters as well as the hardware.
            Assert.False(Start(new[] { "DriverStore/a/iastore.inf", Inf(Vmd) }).Bundle.WillRemoveAHCI);
        }

        [Fact]
        public void VmdWorkaroundIsRecordedFromBuild16299WithoutACopyInTheStore()
        {
            // The value follows DeviceDriverSetupBehavior.ToRecordField: the four fields are
            // joined by ';', and Enum.ToString prints the [Flags] value 3 as "UpdateDriver,
            // InstallNullDriver".
            Assert.Equal("NormalFileCopy;Any;None;UpdateDriver, InstallNullDriver", Variable(Start(new[] { "os.txt", "10.0.16299" }), VmdKey));
            // Build 15063 is expected to record no key.
            Assert.Null(Variable(Start(new[] { "os.txt", "10.0.15063" }), VmdKey));
            // A copy of iavroc.inf already in the driver store is expected to suppress the key.
            Assert.Null(Variable(Start(new[] { "DriverStore/oem/iavroc.inf", Inf(Vmd) }), VmdKey));
            // With the x64 iavroc.inf removed (null) and iastore.inf offered instead, no key is
            // expected, even though iastore.inf lists the present ID.
            Assert.Null(Variable(Start(new[] { "payload/x64/iavroc.inf", null, "payload/x64/iastore.inf", Inf(Vmd) }), VmdKey));
        }

        [Fact]
        public void StoreAppsAreLookedUpAtUninstall()
        {
            var apps = new[] { "apps.txt", "App.B 1.2.0.0" };
            // The expected UWPAppList names App.A and App.B but not App.D. That matches
            // GetStringIndexedList, which stops at the unset UWPApp3.
            var found = Start(apps, "/uninstall", "UWPApp1=App.A", "UWPApp2=App.B", "UWPApp4=App.D");
            Assert.True(found.Bundle.UWPAppDetected);
            Assert.Equal("1", Variable(found, "VROC_RemoveUWPApp"));
            // App.A is not in apps.txt yet appears in the list, so the list carries every listed
            // name, while apps.txt decides UWPAppDetected.
            Assert.Equal("Where-Object [\\{] $_.Name -imatch '(App.A\"|\"App.B)' [\\}]", Variable(found, "UWPAppList"));

            // With /nogui the app is still detected, but VROC_RemoveUWPApp is expected to stay
            // unset.
            var quiet = Start(apps, "/uninstall", "/nogui", "UWPApp1=App.B");
            Assert.True(quiet.Bundle.UWPAppDetected);
            Assert.Null(Variable(quiet, "VROC_RemoveUWPApp"));

            // No detection when no listed app is in apps.txt.
            Assert.False(Start(apps, "/uninstall", "UWPApp1=App.A").Bundle.UWPAppDetected);
            // No detection on OS 6.1, even when the listed app is in apps.txt.
            Assert.False(Start(apps.Concat(new[] { "os.txt", "6.1.7601" }).ToArray(), "/uninstall", "UWPApp1=App.B").Bundle.UWPAppDetected);
            // An install run is expected to set no UWPAppList.
            Assert.Null(Variable(Start(apps, "UWPApp1=App.B"), "UWPAppList"));
        }

        [Fact]
        public void SameVersionPresentButNotRegisteredFailsRepairModifyAndUninstall()
        {
            foreach (var action in new[] { "/repair", "/modify", "/uninstall" })
            {
                // Burn sets WixBundleVersion from the example assembly's version, which this test
                // takes to be 1.0.0.0. A related bundle of that same version, with
                // WixBundleInstalled unset, is expected to give error 1638 for each maintenance
                // action.
                Assert.Equal(new[] { 1638 }, Start(Plain, action, "RelatedBundleVersion=1.0.0.0").Bundle.Errors);
            }

            // Any one of these clears the error: the bundle is registered, the related version is
            // older, or the run is an install.
            Assert.Empty(Start(Plain, "/repair", "RelatedBundleVersion=1.0.0.0", "WixBundleInstalled=1").Bundle.Errors);
            Assert.Empty(Start(Plain, "/repair", "RelatedBundleVersion=0.9.0.0").Bundle.Errors);
            Assert.Empty(Start(Plain, "RelatedBundleVersion=1.0.0.0").Bundle.Errors);
        }

        [Fact]
        public void NoPayloadInfForThePresentHardwareIsError20004()
        {
            var absent = new[] { "hardware.txt", @"PCI\VEN_8086&DEV_0000" };
            // A present hardware ID that no payload INF lists is expected to give 20004.
            Assert.Equal(new[] { 20004 }, Start(absent).Bundle.Errors);
            // With the payload INF removed entirely, the same hardware is expected to give no
            // error.
            Assert.Empty(Start(absent.Concat(new[] { "payload/x64/iavroc.inf", null }).ToArray()).Bundle.Errors);
            // This INF has only an undecorated Models section and still matches, since
            // MatchesHardware also tries the plain model name.
            Assert.Empty(Start(new[] { "payload/x64/iavroc.inf", "[Manufacturer]\n%V% = Models\n[Models]\n%D% = Install, " + Vmd }).Bundle.Errors);
        }

        [Fact]
        public void WarningTextFollowsTheBundleAction()
        {
            // Install is the default action, because Burn sets LaunchAction.Install before it
            // reads the arguments.
            Assert.StartsWith("Setup will install", Start(Plain).Warning);
            Assert.StartsWith("Setup will remove", Start(Plain, "/uninstall").Warning);
        }

        [Fact]
        public void StoreAppPageSwitchesToUnattendedWhenCleared()
        {
            var burn = Start(Plain);
            // Null resources is enough here, as these pages read no strings. burn.Bundle is the
            // VROCBundle, so the IVROCBundle cast holds.
            var page = new RemoveUWPAppViewModel(burn.Bundle, burn.Wizard.EventAggregator, null, burn.Wizard);
            // Expected to start true on an attended install with no switches.
            Assert.True(page.RemoveUWPApp);
            page.RemoveUWPApp = false;
            Assert.Equal("1", Variable(burn, "VROC_SuppressGUI"));
            page.RemoveUWPApp = true;
            Assert.Equal("0", Variable(burn, "VROC_SuppressGUI"));

            var nogui = Start(Plain, "/nogui");
            // After /nogui, choosing removal is expected to leave VROC_SuppressGUI at 1.
            new RemoveUWPAppViewModel(nogui.Bundle, nogui.Wizard.EventAggregator, null, nogui.Wizard).RemoveUWPApp = true;
            Assert.Equal("1", Variable(nogui, "VROC_SuppressGUI"));
        }

        [Fact]
        public void OobPageWritesRunOOBService()
        {
            var burn = Start(Plain);
            var page = new OOBAgentViewModel(burn.Bundle, burn.Wizard.EventAggregator, null, burn.Wizard) { RunOOBService = true };
            Assert.Equal("1", Variable(burn, "VROC_RunOOBService"));
            Assert.True(page.RunOOBService);
        }

        [Fact]
        public void AhciPageMovesTheWizard()
        {
            var burn = Start(Plain);
            // A plain framework Wizard gives a known install flow of License then Confirmation.
            // Burn only loads its own wizard's flow where WPF is found. Initialize resolves the
            // bundle Burn registered in the container, and that bundle's action is Install.
            var wizard = new Wizard();
            wizard.RegisterUnityTypes(burn.Container);
            wizard.Initialize();
            wizard.LoadFlow();
            var page = new AHCIUninstallWarningViewModel(burn.Bundle, wizard.EventAggregator, null, wizard);
            // Next moves the index from 0 to 1, and Back returns it to 0. Each read of CurrentPage
            // calls the page factory, so each read makes a new view.
            page.NextPage.Execute(null);
            Assert.IsType<ConfirmationView>(wizard.CurrentPage);
            page.PreviousPage.Execute(null);
            Assert.IsType<LicenseView>(wizard.CurrentPage);
        }

        /// <summary>
        /// Trace through MatchesHardware: the Manufacturer line "%V% = Models, NTamd64" gives the
        /// candidate sections "Models.NTamd64" and "Models". The first holds "%D% = Install, id",
        /// and the value after "Install" is the ID that is checked against hardware.txt.
        /// </summary>
        private static string Inf(string hardwareId) => "[Manufacturer]\n%V% = Models, NTamd64\n[Models.NTamd64]\n%D% = Install, " + hardwareId + "\n";

        private static string Variable(Burn burn, string name) => burn.Engine.GetStringVariable(name);

        /// <summary>Runs Burn with the arguments on a new machine folder; a null text leaves that file out.</summary>
        private static Burn Start(string[] files, params string[] args)
        {
            // The defaults are Windows 10 build 19041, the VMD ID as the only hardware, and a
            // payload INF listing that ID. files holds pairs of path and text, and each pair
            // replaces or adds one entry.
            var machine = new Dictionary<string, string> { ["os.txt"] = "10.0.19041", ["hardware.txt"] = Vmd, ["payload/x64/iavroc.inf"] = Inf(Vmd) };
            // files must hold an even count; an odd count reads past the end and throws
            // IndexOutOfRangeException.
            for (var i = 0; i < files.Length; i += 2)
            {
                machine[files[i]] = files[i + 1];
            }

            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Entries whose text is null are skipped, so naming a default file with null removes
            // it from the machine.
            foreach (var file in machine.Where(f => f.Value != null))
            {
                var path = Path.Combine(folder, file.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, file.Value);
            }

            // This is set for the whole process before Burn is built, because BurnEngine's
            // constructor reads os.txt through STUB_MACHINE straight away.
            Environment.SetEnvironmentVariable("STUB_MACHINE", folder);
            return new Burn(args);
        }
    }
}
