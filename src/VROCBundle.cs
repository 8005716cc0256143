/*
 * Customizes the bundle's detection phase. After detection it looks for native AHCI drivers that
 * match the hardware, stores a driver setup behavior when needed and copies command-line settings
 * into engine variables. On uninstall it also looks for installed UWP apps, and it raises errors
 * for an unsupported platform or a same-version state. RegisterUnityTypes must run before
 * Initialize, because Initialize resolves the settings, engine and extraction engine from the
 * container stored there, and OnDetectComplete relies on those fields. RemoveUWPApp, RunOOBService
 * and SuppressGUI live in engine variables named VROC_*, while UWPAppDetected and WillRemoveAHCI
 * are fields with change notification.
 */
namespace Bootstrapper.UI.VROC
{
    using System.IO;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Core;
    using Core.Extraction;
    using Intel.Deployment.Package;
    using Intel.Deployment.Unity;
    using Intel.Deployment.WindowsInstaller;
    using Intel.Deployment.Framework;
    using Prism.Events;
    using Intel.Tools.DeviceManager;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    public class VROCBundle : Bundle, IVROCBundle
    {
        private IUnityContainer unityContainer;
        /// <summary>
        /// Set in Initialize with an as cast, so it holds null if the registered ICommandSettings
        /// is some other type.
        /// </summary>
        private VROCCommandSettings commandSettings;
        private IEngine engine;
        private IExtractionEngine extractionEngine;
        private bool uwpAppDetected;
        private bool willRemoveAHCI;

        public override void RegisterUnityTypes(IUnityContainer unityContainer)
        {
            base.RegisterUnityTypes(unityContainer);
            this.unityContainer = unityContainer;
            // Registers a delegate that builds VROCCommandSettings from the resolved Burn Command,
            // so Initialize gets the VROC-specific options.
            unityContainer.RegisterInstance<ICommandSettings>(() => new VROCCommandSettings(unityContainer.Resolve<Command>()));
        }

        public override void Initialize()
        {
            base.Initialize();
            this.commandSettings = this.unityContainer.Resolve<ICommandSettings>() as VROCCommandSettings;
            this.engine = this.unityContainer.Resolve<IEngine>();
            this.extractionEngine = this.unityContainer.Resolve<IExtractionEngine>();

            // Check if the suppressdrivers flag is set and disable the drivers scenario in the MSI
            if (!this.commandSettings.InstallDrivers)
            {
                // The variable is set only when nodrv was passed. Otherwise it is left untouched
                // rather than set to false.
                this.SetBoolean("VROC_SuppressDrivers", true);
            }
        }

        /// <summary>
        /// On build 16299 and later, extracts the INFs to a temporary folder. If x64\iavroc.inf
        /// exists and none of its drivers are installed yet, stores a serialized driver setup
        /// behavior in an engine variable. Any earlier exit (older build, nonzero extraction
        /// result, missing INF, drivers already installed) leaves the variable unset.
        /// </summary>
        private void CheckVMDWorkaround()
        {
            // VMD Bit20 workaround only needed for Win10 RS3 and greater.
            if (Machine.OSVersion.Build < 16299)
            {
                return;
            }

            // The temporary folder is disposed at the end of this block, so the INF must be read
            // inside it.
            using (TempFolder tempDirectory = TempFolder.Create())
            {
                if (this.extractionEngine.ExtractInf(new DirectoryInfo(tempDirectory.FullName)) != 0)
                {
                    return;
                }

                string vrocInfPath = Path.Combine(tempDirectory.FullName, "x64", "iavroc.inf");
                if (!File.Exists(vrocInfPath))
                {
                    return;
                }

                using (var vrocInf = new InfFile(vrocInfPath))
                {
                    // If any driver from this INF is already installed, the behavior record is
                    // skipped.
                    if (new Driver(vrocInf.Filename).Setup.InstalledDrivers.Any())
                    {
                        return;
                    }

                    DeviceDriverSetupBehavior behavior = new DeviceDriverSetupBehavior
                    {
                        Install = DeviceDriverSetupBehavior.InstallBehavior.NormalFileCopy,
                        HardwareMatch = DeviceDriverSetupBehavior.HardwareMatchBehavior.Any,
                        VirtualDevice = DeviceDriverSetupBehavior.VirtualDeviceBehavior.None,
                        SetupDiFlags = DiInstallDriverFlags.UpdateDriver | DiInstallDriverFlags.InstallNullDriver
                    };

                    // The variable name embeds the INF file name. The value is the behavior's
                    // record-field form.
                    this.engine.SetStringVariable("DEVICEDRIVERSETUPBEHAVIOR.iavroc.inf.AC466FD1", behavior.ToRecordField());
                }
            }
        }

        /// <summary>
        /// Order matters: the AHCI and VMD checks and the settings copy run before the error checks
        /// and the base call. status can be overwritten twice. If both error conditions hold,
        /// RaiseError runs with 1638 and then with 20004, and base receives 20004.
        /// </summary>
        protected override void OnDetectComplete(int status)
        {
            this.CheckManagedAHCIInstalled();
            this.CheckVMDWorkaround();

            // Going through the setters writes the command-line values into the engine variables,
            // so later UI toggles start from them.
            this.SuppressGUI = commandSettings.SuppressGUIInstallation;
            this.RunOOBService = commandSettings.RunOOBService;

            if (this.Action == BundleAction.Uninstall)
            {
                // UWP detection runs only for uninstall on Windows versions newer than 6.1.
                if (Evaluate("VersionNT > v6.1"))
                {
                    this.DetectUWPApp();
                }
            }

            // Raised when the bundle is not already installed, the installed version equals this
            // bundle's version, and the action matches the RepairRemove | Uninstall behavior mask.
            if (!this.IsAlreadyInstalled && (this.InstalledVersion == this.Version) && (this.Action.HasBehavior(BundleActionBehavior.RepairRemove | BundleActionBehavior.Uninstall)))
            {
                status = 1638;
                this.RaiseError(status);
            }

            // Extracts the INFs again, separately from the VMD check.
            if (!this.CheckIfSupportedPlatform())
            {
                status = 20004;
                this.RaiseError(status);
            }

            //Enable automatic restart even in UI mode
            if (!this.ShowUI)
            {
                // Without UI the restart mode follows the flag exactly. With UI the flag can only
                // raise it to Automatic; otherwise the existing Restart value is kept.
                this.Restart = commandSettings.AutomaticRestart ? Restart.Automatic : Restart.Never;
            }
            else if (commandSettings.AutomaticRestart)
            {
                this.Restart = Restart.Automatic;
            }

            base.OnDetectComplete(status);
        }

        /// <summary>
        /// Returns true as soon as one listed INF under x64 exists and matches the hardware,
        /// checking in list order. INFs missing from the extraction are skipped. A nonzero
        /// extraction result counts as supported, so only a successful extraction with no matching
        /// INF returns false.
        /// </summary>
        private bool CheckIfSupportedPlatform()
        {
            using (TempFolder tempDirectory = TempFolder.Create())
            {
                // Extract all INFs
                if (this.extractionEngine.ExtractInf(new DirectoryInfo(tempDirectory.FullName)) != 0)
                {
                    Log.WriteLine("Failed to extract infs for supported platform check");
                    return true;
                }

                var infs = new List<string>();
                // Add T INFs here
                infs.Add("iastore.inf");
                infs.Add("iastorb.inf");
                infs.Add("iastort.inf");
                // Add VROC INFs here
                infs.Add("iavroc.inf");

                foreach (var inf in infs)
                {
                    string infFilePath = Path.Combine(tempDirectory.FullName, "x64", inf);

                    if (File.Exists(infFilePath))
                    {
                        if (CheckDevicePresence(infFilePath))
                        {
                            Log.WriteLine(inf + " is supported on this platform. Continuing installation...");
                            return true;
                        }
                        else
                        {
                            Log.WriteLine(inf + " is not supported on this platform");
                        }
                    }
                }
            }

            Log.WriteLine("No INFs are supported on this platform");
            return false;
        }

        /// <summary>
        /// True only when the file exists, opens and matches present hardware. Exceptions while
        /// reading the INF are logged and give false, so callers treat an unreadable INF as absent
        /// hardware.
        /// </summary>
        private bool CheckDevicePresence(string infFilePath)
        {
            if (File.Exists(infFilePath))
            {
                try
                {
                    using (var infFile = new InfFile(infFilePath))
                    {
                        return infFile.MatchesHardware;
                    }
                }
                catch (Exception e)
                {
                    Log.WriteException("An error occured while attempting to detect device presence: " + infFilePath);
                    Log.WriteException("Not a critical error, continuing. Stack trace below.");
                    Log.WriteException(e);
                }
            }
            else
            {
                Log.WriteLine("File not found: " + infFilePath);
                Log.WriteLine("Not an error, skipping device presence check.");
            }
            return false;
        }

        /// <summary>
        /// Null is treated as an empty name, and embedded single quotes are doubled to form a
        /// PowerShell single-quoted literal, e.g. app's → 'app''s'. Any nonempty output from the
        /// Version query counts as installed. Errors while running PowerShell are logged and count
        /// as not installed.
        /// </summary>
        private bool DetectUWPApp(string appName)
        {
            var quotedAppName = "'" + (appName ?? string.Empty).Replace("'", "''") + "'";
            var shellCmdArguments = string.Format(CultureInfo.InvariantCulture, "-NoLogo -NonInteractive (Get-AppxPackage {0}).Version", quotedAppName);
            var powershellCmd = PowerShell.ExePath;
            var output = string.Empty;

            if (File.Exists(powershellCmd))
            {
                try
                {
                    Log.WriteLine("Running command: \"{0}\" {1}", powershellCmd, shellCmdArguments);
                    output = this.DetectAppxPackage_RunPowershellCommand(powershellCmd, shellCmdArguments);
                }
                catch (Exception e)
                {
                    Log.WriteException("An error occurred while retrieving the installed UWP app version, details below.");
                    Log.WriteException("Not a critical error, continuing...");
                    Log.WriteException(e);
                }

                // When the package is absent, the Version expression prints nothing, so the output
                // stays empty.
                if (!string.IsNullOrEmpty(output))
                {
                    output = output.Trim();
                    Log.WriteLine("Found installed UWP app, version: " + output);
                    return true;
                }
            }
            else
            {
                Log.WriteException("Powershell executable not found. Skipping UWP app removal.");
            }

            return false;
        }

        /// <summary>
        /// Checks every app returned for the UWPApp list without stopping at the first match.
        /// RemoveUWPApp is preset to true only outside nogui mode. UWPAppList is then set even when
        /// nothing is found, so an empty list yields the pattern '()'.
        /// </summary>
        private void DetectUWPApp()
        {
            var uwpAppList = this.GetStringIndexedList("UWPApp");

            foreach (var currentApp in uwpAppList)
            {
                if (this.DetectUWPApp(currentApp))
                {
                    this.UWPAppDetected = true;

                    // Don't change the prompt to the user when we are running in Quiet mode.
                    if (!commandSettings.SuppressGUIInstallation)
                    {
                        this.RemoveUWPApp = true;
                    }
                }
            }

            // The separator is "|" with the quotes included. For the apps A and B, this gives
            // A"|"B, and the variable becomes Where-Object [\{] $_.Name -imatch '(A"|"B)' [\}].
            var regexFilter = string.Join("\"|\"", uwpAppList);
            this.engine.SetStringVariable("UWPAppList", @"Where-Object [\{] $_.Name -imatch '(" + regexFilter + @")' [\}]");
        }

        /// <summary>
        /// Runs the executable without a window and redirects stdout. Each line is appended with no
        /// separator, and the concatenated text is returned after exit. Any exception is rethrown
        /// wrapped, with the exe path and arguments in its message.
        /// </summary>
        protected string DetectAppxPackage_RunPowershellCommand(string powershellExe, string arguments)
        {
            string output = string.Empty;

            try
            {
                var startInfo = new ProcessStartInfo(powershellExe, arguments);
                startInfo.RedirectStandardOutput = true;
                startInfo.UseShellExecute = false;
                startInfo.WorkingDirectory = new FileInfo(powershellExe).DirectoryName;
                startInfo.CreateNoWindow = true;

                using (var process = new Process())
                {
                    process.StartInfo = startInfo;

                    process.OutputDataReceived += (s, e) =>
                    {
                        // e.Data is null at end of stream; appending null adds nothing.
                        output += e.Data;
                    };

                    process.Start();

                    // Asynchronous reading may start only after Start. With redirected output, the
                    // parameterless WaitForExit also waits for the output handlers to finish, and
                    // it has no timeout.
                    process.BeginOutputReadLine();
                    process.WaitForExit();

                    return output;
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, "Process failed: '{0}' '{1}'", powershellExe, arguments), e);
            }
        }

        /// <summary>
        /// Scans driver tracking entries whose store location is not blank. The first entry named
        /// iaahci.inf or iaahcib.inf (case-insensitive) whose INF matches present hardware sets
        /// WillRemoveAHCI and stops the scan. If there is no such entry, the flag is left as it
        /// was.
        /// </summary>
        private void CheckManagedAHCIInstalled()
        {
            // List of Windows Native AHCI/RST OEM INF file names
            var nativeDrvInfNames = new string[] { "iaahci.inf", "iaahcib.inf" };

            // Check Driver Store Tracking database for Native AHCI/RST
            foreach (var oemDrv in Tracking.GetDriverTrackingEntries().Where(entry => !entry.DriverStoreLocation.IsBlank()))
            {
                if (nativeDrvInfNames.Contains(Path.GetFileName(oemDrv.DriverStoreLocation), StringComparer.OrdinalIgnoreCase) && CheckDevicePresence(oemDrv.DriverStoreLocation))
                {
                    this.WillRemoveAHCI = true;
                    return;
                }
            }
        }

        public bool UWPAppDetected
        {
            get
            {
                return this.uwpAppDetected;
            }
            set
            {
                this.SetProperty(ref this.uwpAppDetected, value);
            }
        }

        public bool RemoveUWPApp
        {
            get
            {
                // An unset variable reads as true, unlike RunOOBService and SuppressGUI.
                return this.engine.GetBooleanVariable("VROC_RemoveUWPApp") ?? true;
            }
            set
            {
                this.engine.SetBooleanVariable("VROC_RemoveUWPApp", value);
                this.RaisePropertyChanged("RemoveUWPApp");

                // If uninstall is unchecked, switch to unattended mode.
                if (value == false)
                {
					this.SuppressGUI = true;
				}
				else
				{
					this.SuppressGUI = commandSettings.SuppressGUIInstallation;
				}
			}
        }

        public bool RunOOBService
        {
            get
            {
                // Comparing the nullable result with true makes an unset variable read as false.
                return this.engine.GetBooleanVariable("VROC_RunOOBService") == true;
            }
            set
            {
                this.engine.SetBooleanVariable("VROC_RunOOBService", value);
                this.RaisePropertyChanged("RunOOBService");
            }
        }

        public bool SuppressGUI
        {
            get
            {
                return this.engine.GetBooleanVariable("VROC_SuppressGUI") == true;
            }
            set
            {
                this.engine.SetBooleanVariable("VROC_SuppressGUI", value);
                this.RaisePropertyChanged("SuppressGUI");
            }
        }

        public bool WillRemoveAHCI
        {
            get
            {
                return this.willRemoveAHCI;
            }
            set
            {
                this.SetProperty(ref this.willRemoveAHCI, value);
            }
        }
    }
}
