/*
 * Checks the firmware install path, using a package with one device group whose two base INFs each
 * name a UEFI resource ID. Machine supplies the WMI instances and varies the capsule-update and
 * password-bypass attributes and the volume's conversion status. Each test hits one branch this
 * way: a normal install that suspends BitLocker, an encryption in progress, or a refused package.
 * Each test checks the exit code, the log text and which INFs reached the driver store.
 */
using Xunit;

namespace ObdaRel.Tests
{
    public class FirmwareJobTests
    {
        /// <summary>
        /// Only fw/fw.inf's ID matches the machine's System Firmware device. It is uppercase here
        /// while the machine reports it lowercase, so a match has to ignore case. other/other.inf's
        /// ID differs and must never be installed.
        /// </summary>
        private const string FirmwareGroups =
            "<devicegroup buildNumber=\"19041\">"
            + "<inf type=\"base\" path=\"fw/fw.inf\"><PNPID>UEFI\\RES_{3A1B2C4D-0000-4E5F-8A9B-0C1D2E3F4A5B}</PNPID></inf>"
            + "<inf type=\"base\" path=\"other/other.inf\"><PNPID>UEFI\\RES_{99999999-0000-4E5F-8A9B-0C1D2E3F4A5B}</PNPID></inf>"
            + "</devicegroup>";

        /// <summary>
        /// A machine with one System Firmware entity, an admin password, and BitLocker on for its
        /// boot volume.
        /// </summary>
        private static string Machine(string capsule = "Enabled", string bypass = "RebootBypass", string conversionStatus = "1")
        {
            // The same DeviceID goes into both the Win32_Volume and the encryptable-volume
            // instance, so both describe one volume, the boot volume with drive letter C:.
            const string volume = "<property name=\"DeviceID\">\\\\?\\Volume{1}\\</property>";
            // With the defaults, capsule update is Enabled, bypass is RebootBypass, an admin
            // password is set, protection status is 1 and conversion status is 1. Each method
            // entry lists a ReturnValue of 0 with its out values.
            return TestPackage.OsBuild19045
                + "<instance namespace=\"root\\torritix\\biosattributes\" class=\"EnumerationAttribute\">"
                + "<property name=\"AttributeName\">CapsuleFirmwareUpdate</property><property name=\"CurrentValue\">" + capsule + "</property></instance>"
                + "<instance namespace=\"root\\torritix\\biosattributes\" class=\"EnumerationAttribute\">"
                + "<property name=\"AttributeName\">PasswordBypass</property><property name=\"CurrentValue\">" + bypass + "</property></instance>"
                + "<instance namespace=\"root\\torritix\\wmisecurity\" class=\"PasswordObject\">"
                + "<property name=\"NameId\">Admin</property><property name=\"IsPasswordSet\">1</property></instance>"
                + "<instance namespace=\"root\\cimv2\" class=\"Win32_PnPEntity\"><property name=\"PNPClass\">Firmware</property>"
                + "<property name=\"Name\">System Firmware</property><property name=\"DeviceID\">UEFI\\RES_{3a1b2c4d-0000-4e5f-8a9b-0c1d2e3f4a5b}\\0</property></instance>"
                + "<instance namespace=\"root\\cimv2\" class=\"Win32_Volume\">" + volume + "<property name=\"BootVolume\">true</property></instance>"
                + "<instance namespace=\"root\\CIMV2\\Security\\MicrosoftVolumeEncryption\" class=\"Win32_EncryptableVolume\">" + volume
                + "<property name=\"DriveLetter\">C:</property>"
                + "<method name=\"GetProtectionStatus\"><out name=\"ReturnValue\">0</out><out name=\"ProtectionStatus\">1</out></method>"
                + "<method name=\"GetConversionStatus\"><out name=\"ReturnValue\">0</out><out name=\"ConversionStatus\">" + conversionStatus + "</out></method>"
                + "<method name=\"DisableKeyProtectors\"><out name=\"ReturnValue\">0</out></method></instance>";
        }

        /// <summary>
        /// Both INFs exist on disk, so a wrong selection would show as other/other.inf in the store
        /// rather than as a missing-file failure.
        /// </summary>
        private static TestPackage FirmwarePackage(string machine)
        {
            return new TestPackage(TestPackage.Mup("BIOS", FirmwareGroups), machine).With("fw/fw.inf").With("other/other.inf");
        }

        [Fact]
        public void BlsSuspendsBitLockerAndInstallsTheInfOfTheSystemFirmware()
        {
            using (TestPackage package = FirmwarePackage(Machine()))
            {
                // /bls follows the base build 16299. Exit code 0 with only fw/fw.inf stored shows
                // the other base INF was skipped.
                Assert.Equal(0, package.Install("/bls"));
                Assert.Equal(new[] { "fw/fw.inf" }, package.StoredDrivers);
                Assert.Contains("BitLocker has been suspended for volume for [C: ]", package.Log);
            }
        }

        [Fact]
        public void EncryptionInProgressExitsThirteen()
        {
            // A conversion status of 2 stops the run with exit code 13 before any driver is
            // stored.
            using (TestPackage package = FirmwarePackage(Machine(conversionStatus: "2")))
            {
                Assert.Equal(13, package.Install("/bls"));
                Assert.Contains("BitLocker activity is detected for Volume [C: ]", package.Log);
                Assert.Empty(package.StoredDrivers);
            }
        }

        /// <summary>
        /// Each row turns off one condition: capsule update disabled, or password bypass disabled
        /// while the admin password is set. Both rows end with exit 1, the given reason in the log
        /// and nothing stored.
        /// </summary>
        [Theory]
        [InlineData("Disabled", "RebootBypass", "Capsule Update is not enabled or unknown on the system")]
        [InlineData("Enabled", "Disabled", "Bypassing the Admin Password is not enabled but Admin password is configured")]
        public void FirmwarePackageIsRefused(string capsule, string bypass, string reason)
        {
            using (TestPackage package = FirmwarePackage(Machine(capsule, bypass)))
            {
                Assert.Equal(1, package.Install("/bls"));
                Assert.Contains(reason, package.Log);
                Assert.Empty(package.StoredDrivers);
            }
        }
    }
}
