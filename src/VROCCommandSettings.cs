/*
 * Adds the VROC-specific switches on top of the base settings parsed from the Burn command.
 */
namespace Bootstrapper.UI.VROC
{
    using Intel.Deployment.CommandLine;
    using Core;
    using Intel.Deployment.Framework;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    public class VROCCommandSettings : CommandSettings
    {
        /// <summary>
        /// Defaults to true; passing nodrv sets it to the FlagValue, false.
        /// </summary>
        [OptionAttribute(Long = "nodrv", FlagValue = false)]
        public bool InstallDrivers { get; set; } = true;

        public VROCCommandSettings(Command burnCommand)
            : base(burnCommand)
        {
        }

        [OptionAttribute(Long = "nogui")]
        public bool SuppressGUIInstallation { get; set; }

        /// <summary>
        /// Only automaticrestart also has a short form, b.
        /// </summary>
        [OptionAttribute(Short = 'b', Long = "automaticrestart")]
        public bool AutomaticRestart { get; set; }

        [OptionAttribute(Long = "runservice")]
        public bool RunOOBService { get; set; }
    }
}
