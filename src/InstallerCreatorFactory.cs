/*
 * Maps a kind string to a new IMUPInstaller for "appx", "inf" or "legacy", compared exactly and
 * case-sensitively; any other value yields null, and a null value throws NullReferenceException.
 */
using System;

namespace ObdaRel
{
    /**
     * This will create the installer instance(INF, APPX, LEGACY) based on the value required
     */
    public static class InstallerCreatorFactory
    {
        public static IMUPInstaller createInstallerInstance(string value)
        {
            IMUPInstaller installer = null;
            if (value.Equals("appx"))
            {
                installer = new ApexInstaller();
            }
            else if (value.Equals("inf"))
            {
                installer = new INFInstaller();
            }
            else if (value.Equals("legacy"))
            {
                installer = new LegacyInstaller();
            }
            return installer;
        }
    }
}
