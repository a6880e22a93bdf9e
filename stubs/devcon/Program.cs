// Stand-in for Windows' devcon.exe, which cannot run here. It keeps its devices in devices.txt beside
// itself, one a line (instance path, hardware ID, setup class, description and, when not running, a
// state such as "stopped", tab-separated), and answers only the commands DevConHelper sends, with the
// texts DevConHelper looks for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DevCon
{
    public class Program
    {
        private const string Failed = "devcon failed.";
        private const string Installed = "Drivers installed successfully.";

        public static void Main(string[] args)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "devices.txt");
            var devices = File.Exists(file)
                ? File.ReadAllLines(file).Select(l => l.Split('\t')).ToList()
                : new List<string[]>();
            Console.WriteLine(Run(args, devices));
            File.WriteAllLines(file, devices.Select(d => string.Join("\t", d)));
        }

        private static string Run(string[] args, List<string[]> devices)
        {
            // status and remove name the device as "@<instance path>".
            var device = devices.FirstOrDefault(d => Same("@" + d[0], args[1]));
            switch (args[0])
            {
                case "install":
                {
                    var inf = ReadInf(args[1], args[2]);
                    if (inf == null)
                        return Failed;
                    var prefix = $"ROOT\\{inf[0].ToUpperInvariant()}\\";
                    var number = 0;
                    while (devices.Any(d => Same(d[0], prefix + number.ToString("D4"))))
                        number++;
                    devices.Add(new[] { prefix + number.ToString("D4"), args[2], inf[0], inf[1] });
                    return Installed;
                }
                case "update":
                {
                    var inf = ReadInf(args[1], args[2]);
                    var matching = devices.Where(d => Same(d[1], args[2])).ToList();
                    if (inf == null || matching.Count == 0)
                        return Failed;
                    foreach (var d in matching)
                    {
                        d[2] = inf[0];
                        d[3] = inf[1];
                    }
                    return Installed;
                }
                case "listclass":
                {
                    var inClass = devices.Where(d => Same(d[2], args[1])).ToList();
                    return $"Listing {inClass.Count} devices in setup class \"{args[1]}\" ({args[1]}).\n"
                        + string.Join("\n", inClass.Select(d => $"{d[0]}: {d[3]}"));
                }
                case "status":
                    return device == null ? "No matching devices found."
                        : $"{device[0]}\n    {(device.Length > 4 ? "Device is " + device[4] : "Driver is running")}.";
                case "remove":
                    if (device == null)
                        return "No devices were removed.";
                    devices.Remove(device);
                    return $"{device[0]}: Removed\n1 device(s) were removed.";
            }
            return Failed;
        }

        /// <summary>
        /// Returns the INF's Class and DeviceDesc, the description falling back to the hardware ID,
        /// or null when the file is missing or has no Class.
        /// </summary>
        private static string[] ReadInf(string path, string hardwareId)
        {
            if (!File.Exists(path))
                return null;
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in File.ReadAllLines(path))
            {
                var eq = line.IndexOf('=');
                if (eq > 0)
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Trim('"');
            }
            if (!values.TryGetValue("Class", out var setupClass))
                return null;
            return new[] { setupClass, values.TryGetValue("DeviceDesc", out var desc) ? desc : hardwareId };
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
