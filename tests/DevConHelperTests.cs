/*
 * Drives DevConHelper end to end through devcon, whose device list is the devices.txt beside the
 * tests. The constructor deletes that list so each test starts with no devices. INF files go to a
 * temporary directory for each instance, which Dispose removes. Each test installs first, then
 * lists, queries, updates or removes.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DriverInstallLib.Tests
{
    // One class, so that the tests share the stand-in's devices.txt one at a time.
    public class DevConHelperTests : IDisposable
    {
        private static readonly string devicesFile = Path.Combine(AppContext.BaseDirectory, "devices.txt");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own directory.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public DevConHelperTests()
        {
            File.Delete(devicesFile);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string WriteInf(string deviceDesc)
        {
            var path = Path.Combine(dir, "driver.inf");
            // Doubled braces escape the GUID's braces; devcon reads Class and DeviceDesc from the
            // key=value lines, dropping the quotes. Each call overwrites the same driver.inf.
            File.WriteAllText(path, $"[Version]\nClass=Media\nClassGuid={{4d36e96c-e325-11ce-bfc1-08002be10318}}\n\n[Strings]\nDeviceDesc = \"{deviceDesc}\"\n");
            return path;
        }

        private static string[] Names()
        {
            return DevConHelper.ListInstalledDrivers(DriverClass.Media).Select(d => d.Name).ToArray();
        }

        [Fact]
        public void InstalledDevicesAreListedWithTheirDescriptions()
        {
            DevConHelper.InstallDriver(WriteInf("Test Speaker"), "TEST\\SPEAKER");
            DevConHelper.InstallDriver(WriteInf("Test Microphone"), "TEST\\MIC");

            var drivers = DevConHelper.ListInstalledDrivers(DriverClass.Media);

            // devcon gives each new device the lowest unused four-digit number under ROOT\ and the
            // upper-cased class, so two installs give 0000 then 0001.
            Assert.Equal(new[] { "ROOT\\MEDIA\\0000", "ROOT\\MEDIA\\0001" }, drivers.Select(d => d.Path));
            Assert.Equal(new[] { "Test Speaker", "Test Microphone" }, drivers.Select(d => d.Name));
        }

        [Fact]
        public void InstallThrowsForMissingInf()
        {
            // Assert.Throws requires exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => DevConHelper.InstallDriver(Path.Combine(dir, "missing.inf"), "TEST\\SPEAKER"));
        }

        [Fact]
        public void StatusIsRunningForInstalledDeviceAndErrorForUnknownPath()
        {
            DevConHelper.InstallDriver(WriteInf("Test Speaker"), "TEST\\SPEAKER");

            Assert.Equal(DriverStatus.running, DevConHelper.GetStatus("ROOT\\MEDIA\\0000"));
            Assert.Equal(DriverStatus.error, DevConHelper.GetStatus("ROOT\\MEDIA\\0009"));

            // A fifth field makes devcon report "Device is stopped" instead of "Driver is
            // running", which must map to error.
            File.WriteAllText(devicesFile, "ROOT\\MEDIA\\0000\tTEST\\SPEAKER\tMedia\tTest Speaker\tstopped\n");
            Assert.Equal(DriverStatus.error, DevConHelper.GetStatus("ROOT\\MEDIA\\0000"));
        }

        [Fact]
        public void UpdateRenamesTheDeviceAndThrowsForUnknownHardwareId()
        {
            DevConHelper.InstallDriver(WriteInf("Test Speaker"), "TEST\\SPEAKER");

            DevConHelper.UpdateDriver(WriteInf("Test Speaker 2"), "TEST\\SPEAKER");

            Assert.Equal(new[] { "Test Speaker 2" }, Names());
            Assert.Throws<Exception>(() => DevConHelper.UpdateDriver(WriteInf("Test Speaker 2"), "TEST\\NONE"));
        }

        [Fact]
        public void RemoveDeletesTheDeviceAndThrowsForUnknownPath()
        {
            DevConHelper.InstallDriver(WriteInf("Test Speaker"), "TEST\\SPEAKER");

            DevConHelper.RemoveDriver("ROOT\\MEDIA\\0000", out var needReboot);

            Assert.False(needReboot);
            Assert.Empty(Names());
            // A second removal finds no device, which devcon reports as nothing removed.
            Assert.Throws<Exception>(() => DevConHelper.RemoveDriver("ROOT\\MEDIA\\0000", out _));
        }
    }
}
