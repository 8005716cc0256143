// Stand-in for the Windows machine and the tools that read it (driver store, device manager, payload
// extraction, PowerShell). The machine is the folder named by STUB_MACHINE: os.txt, hardware.txt,
// payload/, DriverStore/ and apps.txt, as the README describes.
namespace Core
{
    using System;
    using System.IO;

    public static class Machine
    {
        public static Version OSVersion => Version.Parse(File.ReadAllText(At("os.txt")).Trim());

        internal static string At(string name) => Path.Combine(Environment.GetEnvironmentVariable("STUB_MACHINE"), name);
    }

    public static class PowerShell
    {
        /// <summary>The stand-in script in the program's folder.</summary>
        public static string ExePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "powershell");
    }

    public static class Log
    {
        public static void WriteLine(string format, params object[] args) => Console.WriteLine(args.Length == 0 ? format : string.Format(format, args));

        public static void WriteException(object exception) => Console.WriteLine(exception);
    }

    public static class StringExtensions
    {
        public static bool IsBlank(this string value) => string.IsNullOrWhiteSpace(value);
    }

    public sealed class TempFolder : IDisposable
    {
        private TempFolder(string fullName)
        {
            this.FullName = fullName;
            Directory.CreateDirectory(fullName);
        }

        public string FullName { get; }

        public static TempFolder Create() => new TempFolder(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));

        public void Dispose() => Directory.Delete(this.FullName, true);
    }
}

namespace Core.Extraction
{
    using System.IO;

    public interface IExtractionEngine
    {
        int ExtractInf(DirectoryInfo folder);
    }

    public class ExtractionEngine : IExtractionEngine
    {
        /// <summary>Copies the payload's INFs into the folder, keeping x64/; 1 when there is no payload.</summary>
        public int ExtractInf(DirectoryInfo folder)
        {
            var payload = Core.Machine.At("payload");
            if (!Directory.Exists(payload))
            {
                return 1;
            }

            foreach (var inf in Directory.GetFiles(payload, "*.inf", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(folder.FullName, inf.Substring(payload.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(inf, copy);
            }

            return 0;
        }
    }
}

namespace Intel.Deployment.WindowsInstaller
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class DriverTrackingEntry
    {
        public string DriverStoreLocation { get; set; }
    }

    public static class Tracking
    {
        /// <summary>One entry per INF in the driver store.</summary>
        public static IEnumerable<DriverTrackingEntry> GetDriverTrackingEntries()
        {
            var store = Core.Machine.At("DriverStore");
            return Directory.Exists(store)
                ? Directory.GetFiles(store, "*", SearchOption.AllDirectories).Where(file => file.EndsWith(".inf", StringComparison.OrdinalIgnoreCase)).Select(inf => new DriverTrackingEntry { DriverStoreLocation = inf })
                : Enumerable.Empty<DriverTrackingEntry>();
        }
    }
}

namespace Intel.Tools.DeviceManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Intel.Deployment.WindowsInstaller;

    public class InfFile : IDisposable
    {
        private readonly Dictionary<string, List<string>> sections = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public InfFile(string path)
        {
            this.Filename = Path.GetFileName(path);
            var section = new List<string>();
            foreach (var line in File.ReadAllLines(path).Select(l => l.Split(';')[0].Trim()).Where(l => l.Length > 0))
            {
                if (line.StartsWith("["))
                {
                    this.sections[line.Trim('[', ']')] = section = new List<string>();
                }
                else
                {
                    section.Add(line);
                }
            }
        }

        public string Filename { get; }

        /// <summary>
        /// True when a hardware ID of a model section ([Manufacturer] names, plain and decorated) is
        /// in the machine's hardware list.
        /// </summary>
        public bool MatchesHardware
        {
            get
            {
                var hardware = new HashSet<string>(File.ReadAllLines(Core.Machine.At("hardware.txt")).Select(l => l.Trim()), StringComparer.OrdinalIgnoreCase);
                return this.Lines("Manufacturer").Select(Values)
                    .SelectMany(models => models.Skip(1).Select(decoration => models[0] + "." + decoration).Concat(new[] { models[0] }))
                    .SelectMany(this.Lines).SelectMany(model => Values(model).Skip(1)).Any(hardware.Contains);
            }
        }

        public void Dispose()
        {
        }

        private static string[] Values(string line) => line.Substring(line.IndexOf('=') + 1).Split(',').Select(v => v.Trim()).ToArray();

        private IEnumerable<string> Lines(string section) => this.sections.TryGetValue(section, out var lines) ? lines : Enumerable.Empty<string>();
    }

    public class Driver
    {
        public Driver(string name)
        {
            this.Setup = new DriverSetup(name);
        }

        public DriverSetup Setup { get; }
    }

    public class DriverSetup
    {
        private readonly string name;

        public DriverSetup(string name)
        {
            this.name = name;
        }

        /// <summary>The driver store's copies of the INF.</summary>
        public IEnumerable<string> InstalledDrivers => Tracking.GetDriverTrackingEntries().Select(e => e.DriverStoreLocation)
            .Where(inf => Path.GetFileName(inf).Equals(this.name, StringComparison.OrdinalIgnoreCase));
    }

    [Flags]
    public enum DiInstallDriverFlags
    {
        UpdateDriver = 1,
        InstallNullDriver = 2,
    }

    public class DeviceDriverSetupBehavior
    {
        public enum InstallBehavior
        {
            NormalFileCopy,
        }

        public enum HardwareMatchBehavior
        {
            Any,
        }

        public enum VirtualDeviceBehavior
        {
            None,
        }

        public InstallBehavior Install { get; set; }

        public HardwareMatchBehavior HardwareMatch { get; set; }

        public VirtualDeviceBehavior VirtualDevice { get; set; }

        public DiInstallDriverFlags SetupDiFlags { get; set; }

        public string ToRecordField() => string.Join(";", this.Install, this.HardwareMatch, this.VirtualDevice, this.SetupDiFlags);
    }
}
