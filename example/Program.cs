/*
 * Turns command-line arguments into one DevConHelper call and prints its result. Any exception,
 * including one from a missing argument, prints its message to standard error and exits with code
 * 1. A first argument that matches no case does nothing and exits normally.
 */
using System;
using DriverInstallLib;

namespace Example
{
    /// <summary>
    /// The first argument picks a DevConHelper call and the rest are its arguments.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            try
            {
                // With no arguments, reading args[0] throws IndexOutOfRangeException, which the
                // catch below reports.
                switch (args[0])
                {
                    case "list":
                        // Parsing ignores case, so "media" gives DriverClass.Media; a name outside
                        // the enum throws and ends in the catch.
                        var driverClass = (DriverClass)Enum.Parse(typeof(DriverClass), args[1], true);
                        foreach (var driver in DevConHelper.ListInstalledDrivers(driverClass))
                            Console.WriteLine($"{driver.Path}: {driver.Name}");
                        break;
                    case "install":
                        DevConHelper.InstallDriver(args[1], args[2]);
                        break;
                    case "update":
                        DevConHelper.UpdateDriver(args[1], args[2]);
                        break;
                    case "status":
                        Console.WriteLine(DevConHelper.GetStatus(args[1]));
                        break;
                    case "remove":
                        DevConHelper.RemoveDriver(args[1], out var needReboot);
                        Console.WriteLine($"needReboot: {needReboot}");
                        break;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Environment.Exit(1);
            }
        }
    }
}
