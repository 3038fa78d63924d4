/*
 * Checks Disk against the machine's real drives, so the outcome depends on the host. A non-system
 * drive is asserted on only if one was found. The system root is listed before and after to show
 * that the probe file was removed.
 */
using System.IO;
using GameLauncher.Utility.Utils;
using Xunit;

namespace GameLauncher.Tests
{
    public class DiskTests
    {
        private const long Gb = 1024L * 1024 * 1024;

        [Fact]
        public void OnlyADriveWithAGigabyteFreeIsTakenAndTheProbeLeavesNothing()
        {
            DriveInfo system = new DriveInfo(Path.GetPathRoot(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)));
            string[] before = Directory.GetFileSystemEntries(system.RootDirectory.FullName);

            string letter = Disk.QueryUsableDisk();
            DriveInfo drive;
            Disk.CheckDisk(out drive);

            if (letter != string.Empty)
            {
                Assert.NotEqual(system.Name, letter);
                Assert.True(new DriveInfo(letter).AvailableFreeSpace >= Gb);
            }
            Assert.Equal(system.AvailableFreeSpace >= Gb, drive != null);
            // This is an ordered comparison; a leftover .tmp entry would change the list.
            Assert.Equal(before, Directory.GetFileSystemEntries(system.RootDirectory.FullName));
        }
    }
}
