/*
 * Finds a usable drive: one with at least 1 GiB free on which a probe file can be written, read
 * back and deleted. QueryUsableDisk looks for such a drive other than the system drive, and
 * CheckDisk tests the system drive itself; both rely on IsUsable.
 */
using System;
using System.IO;

namespace GameLauncher.Utility.Utils
{
    /// <summary>
    /// 查找可用 (可写入、读取、删除且可用空间不小于1G) 的盘符
    /// </summary>
    public static class Disk
    {
        private const long MinFreeSpace = 1024L * 1024 * 1024;

        /// <summary>
        /// 系统盘以外第一个可用的本地固定盘, 如 D:\; 没有时返回空
        /// </summary>
        public static string QueryUsableDisk()
        {
            string systemDrive = SystemDriveName();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                // IsReady is checked before IsUsable because reading free space on a drive that is
                // not ready throws; the first match in GetDrives order wins.
                if (drive.DriveType == DriveType.Fixed && drive.IsReady
                    && !string.Equals(drive.Name, systemDrive, StringComparison.OrdinalIgnoreCase) && IsUsable(drive))
                {
                    return drive.Name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// 系统盘可用时返回它, 否则 drive 为 null
        /// </summary>
        public static void CheckDisk(out DriveInfo drive)
        {
            drive = new DriveInfo(SystemDriveName());
            if (!drive.IsReady || !IsUsable(drive))
            {
                drive = null;
            }
        }

        /// <summary>
        /// 系统盘: 系统公共数据文件夹 (如 C:\ProgramData) 所在的盘
        /// </summary>
        private static string SystemDriveName()
        {
            return Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
        }

        private static bool IsUsable(DriveInfo drive)
        {
            if (drive.AvailableFreeSpace < MinFreeSpace) return false;

            string probe = Path.Combine(drive.RootDirectory.FullName, Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                System.IO.File.WriteAllText(probe, probe);
                bool read = System.IO.File.ReadAllText(probe) == probe;
                System.IO.File.Delete(probe);
                // The drive counts as usable only if the text read back matches and the file is
                // gone after Delete; any IO or access error goes to the catch.
                return read && !System.IO.File.Exists(probe);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
