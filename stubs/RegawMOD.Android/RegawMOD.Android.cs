// Stand-in for the RegawMOD.Android library, which no package registry serves: only the members
// that Fastboot_Tools calls, written from those calls. It does the work by running the adb and
// fastboot programs found on PATH and returning what they print, standard output and error together.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace RegawMOD.Android
{
    /// <summary>
    /// The modes a phone can be found in.
    /// </summary>
    public enum DeviceState
    {
        ONLINE,
        RECOVERY,
        FASTBOOT,
        OFFLINE,
        UNKNOWN
    }

    /// <summary>
    /// Finds the connected phone and ends the adb server.
    /// </summary>
    public sealed class AndroidController : IDisposable
    {
        static readonly AndroidController instance = new AndroidController();

        public static AndroidController Instance
        {
            get { return instance; }
        }

        public bool HasConnectedDevices
        {
            get { return GetConnectedDevice() != null; }
        }

        /// <summary>
        /// The first phone that adb lists, else the first that fastboot lists; null when there is none.
        /// </summary>
        public Device GetConnectedDevice()
        {
            foreach (string line in Adb.ExecuteAdbCommand(Adb.FormAdbCommand("devices")).Split('\n'))
            {
                string[] fields = line.Trim().Split('\t');
                if (fields.Length == 2)
                {
                    switch (fields[1])
                    {
                        case "device":
                            return new Device(fields[0], DeviceState.ONLINE);
                        case "recovery":
                            return new Device(fields[0], DeviceState.RECOVERY);
                        case "offline":
                            return new Device(fields[0], DeviceState.OFFLINE);
                        default:
                            return new Device(fields[0], DeviceState.UNKNOWN);
                    }
                }
            }
            string[] fastboot_fields = Fastboot.ExecuteFastbootCommand(Fastboot.FormFastbootCommand("devices")).Split(new char[] { '\t', ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return fastboot_fields.Length == 0 ? null : new Device(fastboot_fields[0], DeviceState.FASTBOOT);
        }

        /// <summary>
        /// Ends the adb server.
        /// </summary>
        public void Dispose()
        {
            Adb.ExecuteAdbCommand(Adb.FormAdbCommand("kill-server"));
        }
    }

    /// <summary>
    /// One phone, known by its serial number; every read asks the phone afresh.
    /// </summary>
    public sealed class Device
    {
        internal readonly string serial;
        readonly DeviceState state;

        internal Device(string serial, DeviceState state)
        {
            this.serial = serial;
            this.state = state;
        }

        public DeviceState State
        {
            get { return state; }
        }

        public BatteryInfo Battery
        {
            get { return new BatteryInfo(Shell("dumpsys battery")); }
        }

        public BuildProp BuildProp
        {
            get { return new BuildProp(this); }
        }

        public BusyBox BusyBox
        {
            get { return new BusyBox(this); }
        }

        public Su Su
        {
            get { return new Su(this); }
        }

        public bool HasRoot
        {
            get { return Shell("su -c id").Contains("uid=0"); }
        }

        public bool InstallApk(string path)
        {
            int exit_code;
            return Run(out exit_code, "install", "\"" + path + "\"").Contains("Success");
        }

        public bool PullFile(string phone_path, string pc_path)
        {
            int exit_code;
            Run(out exit_code, "pull", "\"" + phone_path + "\"", "\"" + pc_path + "\"");
            return exit_code == 0;
        }

        public void Reboot()
        {
            int exit_code;
            Run(out exit_code, "reboot");
        }

        public void RebootRecovery()
        {
            int exit_code;
            Run(out exit_code, "reboot", "recovery");
        }

        public void RebootBootloader()
        {
            int exit_code;
            Run(out exit_code, "reboot", "bootloader");
        }

        /// <summary>
        /// Runs a command in the phone's shell; empty text when adb cannot reach the phone or the command fails.
        /// </summary>
        internal string Shell(string command)
        {
            int exit_code;
            string text = Run(out exit_code, "shell", command);
            return exit_code == 0 ? text : "";
        }

        string Run(out int exit_code, params string[] arguments)
        {
            return Tool.Run("adb", "-s " + serial + " " + string.Join(" ", arguments), null, out exit_code);
        }
    }

    /// <summary>
    /// The battery as the phone reports it; zero when it cannot be read.
    /// </summary>
    public sealed class BatteryInfo
    {
        readonly int level;
        readonly double voltage;

        internal BatteryInfo(string dump)
        {
            Match level_match = Regex.Match(dump, @"level: (\d+)");
            Match voltage_match = Regex.Match(dump, @"voltage: (\d+)");
            level = level_match.Success ? int.Parse(level_match.Groups[1].Value) : 0;
            voltage = voltage_match.Success ? int.Parse(voltage_match.Groups[1].Value) / 1000.0 : 0;
        }

        /// <summary>
        /// Charge in percent.
        /// </summary>
        public int Level
        {
            get { return level; }
        }

        /// <summary>
        /// Voltage in volts.
        /// </summary>
        public double Voltage
        {
            get { return voltage; }
        }
    }

    /// <summary>
    /// The phone's build properties.
    /// </summary>
    public sealed class BuildProp
    {
        readonly Device device;

        internal BuildProp(Device device)
        {
            this.device = device;
        }

        public string GetProp(string name)
        {
            return device.Shell("getprop " + name).Trim();
        }
    }

    /// <summary>
    /// BusyBox on the phone.
    /// </summary>
    public sealed class BusyBox
    {
        readonly Device device;

        internal BusyBox(Device device)
        {
            this.device = device;
        }

        public bool IsInstalled
        {
            get { return Version != ""; }
        }

        /// <summary>
        /// The version from the first line that busybox prints; empty when it is not installed.
        /// </summary>
        public string Version
        {
            get { return Regex.Match(device.Shell("busybox 2>&1 | head -n 1"), @"BusyBox v(\S+)").Groups[1].Value; }
        }
    }

    /// <summary>
    /// The su program on the phone.
    /// </summary>
    public sealed class Su
    {
        readonly Device device;

        internal Su(Device device)
        {
            this.device = device;
        }

        public string Version
        {
            get { return device.Shell("su -v").Trim(); }
        }
    }

    /// <summary>
    /// An adb command line, its arguments joined with spaces.
    /// </summary>
    public sealed class AdbCommand
    {
        internal string arguments;
    }

    /// <summary>
    /// A fastboot command line, its arguments joined with spaces.
    /// </summary>
    public sealed class FastbootCommand
    {
        internal string arguments;
    }

    /// <summary>
    /// Runs adb.
    /// </summary>
    public static class Adb
    {
        public static AdbCommand FormAdbCommand(string command, params object[] arguments)
        {
            return new AdbCommand { arguments = Tool.Join(command, arguments) };
        }

        public static string ExecuteAdbCommand(AdbCommand command)
        {
            int exit_code;
            return Tool.Run("adb", command.arguments, null, out exit_code);
        }

        /// <summary>
        /// Opens the phone's shell and writes each line to its input.
        /// </summary>
        public static void ExecuteAdbShellCommandInputString(Device device, params string[] input_lines)
        {
            int exit_code;
            Tool.Run("adb", "-s " + device.serial + " shell", input_lines, out exit_code);
        }
    }

    /// <summary>
    /// Runs fastboot.
    /// </summary>
    public static class Fastboot
    {
        public static FastbootCommand FormFastbootCommand(string command, params object[] arguments)
        {
            return new FastbootCommand { arguments = Tool.Join(command, arguments) };
        }

        public static string ExecuteFastbootCommand(FastbootCommand command)
        {
            int exit_code;
            return Tool.Run("fastboot", command.arguments, null, out exit_code);
        }

        public static void ExecuteFastbootCommandNoReturn(FastbootCommand command)
        {
            ExecuteFastbootCommand(command);
        }
    }

    /// <summary>
    /// Runs the programs.
    /// </summary>
    static class Tool
    {
        internal static string Join(string command, object[] arguments)
        {
            return string.Join(" ", new object[] { command }.Concat(arguments));
        }

        /// <summary>
        /// Runs a program on PATH, writes the input lines to it, and returns all that it printed.
        /// </summary>
        internal static string Run(string program, string arguments, string[] input_lines, out int exit_code)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments);
            start.UseShellExecute = false;
            start.CreateNoWindow = true;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                Task<string> error = process.StandardError.ReadToEndAsync();
                try
                {
                    foreach (string line in input_lines ?? new string[0])
                    {
                        process.StandardInput.WriteLine(line);
                    }
                    process.StandardInput.Close();
                }
                catch (IOException)
                {
                    // The program ended without reading its input.
                }
                string text = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                exit_code = process.ExitCode;
                return text;
            }
        }
    }
}
