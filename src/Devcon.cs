/*
 * Drives devcon.exe from the application's base directory to list, install, update, query and
 * remove drivers. Each method builds a command line, runs it through Runner.Exec and reads the
 * captured standard output. Listing parses lines into DriverInfo, status maps a matched word to
 * DriverStatus, and the other methods look for fixed phrases and throw when those are absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace DriverInstallLib
{
    public class DevConHelper
    {
        public static List<DriverInfo> ListInstalledDrivers(DriverClass _class)
        {
            var drivers = new List<DriverInfo>();
            var stdOut = Runner.Exec(AppDomain.CurrentDomain.BaseDirectory + "/devcon.exe", $"listclass {_class}");

            // devcon produces output like this:
            // Listing 10 devices in setup class "Media" (Media or Recording or I/O Device or MULTIFUNCTION):
            // this doesnt seem to be reliable across versions so we'll use Regex.Match
            var m = Regex.Match(stdOut, $"Listing [0-9]+ devices in setup class \\\"{_class}\\\" \\(", RegexOptions.IgnoreCase);
            // When the header matches, everything through its opening parenthesis is cut off;
            // otherwise the whole output is scanned.
            if (m != null && m.Length > 0)
                stdOut = stdOut.Substring(m.Index + m.Length);

            if (stdOut != null)
            {
                var lines = stdOut.Split('\n');
                foreach (var line in lines)
                {
                    if (line.Contains(":"))
                    {
                        // Text left of the first colon becomes Path and the next segment becomes
                        // Name. For example, "ROOT\MEDIA\0000 : Sound Device\r" gives Path
                        // ROOT\MEDIA\0000 and Name Sound Device, with Trim dropping the carriage
                        // return; anything after a second colon is lost.
                        var parts = line.Split(':');
                        if (parts.Length > 1)
                        {
                            drivers.Add(new DriverInfo()
                            {
                                Name = parts[1].Trim(),
                                Path = parts[0].Trim()
                            });
                        }
                    }
                }
            }

            return drivers;
        }

        public static void InstallDriver(string infoPath, string hardwareId)
        {
            var stdOut = Runner.Exec(AppDomain.CurrentDomain.BaseDirectory + "/devcon.exe", $"install {QuoteArg(infoPath)} {QuoteArg(hardwareId)}");
            // Success is judged only by this phrase, and on failure the whole output becomes the
            // exception message.
            if (!stdOut.Contains("Drivers installed successfully")) throw new Exception(stdOut);
        }

        public static DriverStatus GetStatus(string driverPath)
        {
            // The @ prefix makes devcon treat driverPath as a device instance ID. Only the first
            // status phrase in the output is read.
            var stdOut = Runner.Exec(AppDomain.CurrentDomain.BaseDirectory + "/devcon.exe", $"status {QuoteArg("@" + driverPath)}");
            var match = Regex.Match(stdOut, "(Driver|Device) is (?<status>[\\w]+)");
            if (match == null || match.Length == 0)
                return DriverStatus.error;
            // A captured word that is not exactly a DriverStatus name, such as "stopped", returns error.
            DriverStatus status;
            return Enum.TryParse(match.Groups["status"].Value, out status) ? status : DriverStatus.error;
        }

        public static void UpdateDriver(string infoPath, string hardwareId)
        {
            var stdOut = Runner.Exec(AppDomain.CurrentDomain.BaseDirectory + "/devcon.exe", $"update {QuoteArg(infoPath)} {QuoteArg(hardwareId)}");
            if (!stdOut.Contains("Drivers installed successfully")) throw new Exception(stdOut);
        }


        /// <param name="needReboot">true if remove requires a reboot</param>
        public static void RemoveDriver(string driverPath, out bool needReboot)
        {
            var stdOut = Runner.Exec(AppDomain.CurrentDomain.BaseDirectory + "/devcon.exe", $"remove {QuoteArg("@" + driverPath)}");
            // This check must come first, because its phrase also contains "were removed" and
            // would otherwise pass the final success test.
            if (stdOut.Contains("No devices were removed"))
                throw new Exception("remove failed");
            else if (stdOut.Contains("Removed on reboot"))
                needReboot = true;
            else
            {
                needReboot = false;
                if (!stdOut.Contains("were removed")) throw new Exception(stdOut);
            }
        }

        /// <summary>
        /// Wraps value in double quotes and escapes inner quotes, so a"b becomes "a\"b" and null
        /// becomes "".
        /// </summary>
        private static string QuoteArg(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
        }
    }

    /// <summary>
    /// Names must match the word devcon prints after "is", since GetStatus maps that word with
    /// Enum.TryParse.
    /// </summary>
    public enum DriverStatus
    {
        running,
        error,
        disabled
    }

    /// <summary>
    /// Each name is written into the listclass command and the header pattern, so it must match
    /// devcon's setup class spelling.
    /// </summary>
    public enum DriverClass
    {
        Media
    }

    public class DriverInfo
    {
        public string Name { get; set; }
        public string Path { get; set; }
    }
}
