/*
 * Checks that the drive holding a folder has at least the given number of free bytes. GetPathRoot
 * turns C:\Apps\X into C:\.
 */
using System.IO;

namespace ZwUpdateHost.Model
{
    public static class ZwPreInstallValidator
    {
        public static bool VerifyDiskSpaceBeforeInstall(string dir, long bytes)
        {
            return new DriveInfo(GetDriveName(dir)).AvailableFreeSpace >= bytes;
        }

        public static string GetDriveName(string dir)
        {
            return Path.GetPathRoot(dir);
        }
    }
}
