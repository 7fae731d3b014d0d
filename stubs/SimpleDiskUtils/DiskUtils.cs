// Stand-in for Simple Disk Utils: free space of the drive holding the persistent data path, read
// through System.IO.DriveInfo.
using System;
using System.IO;

namespace SimpleDiskUtils
{
    public static class DiskUtils
    {
        static DriveInfo Drive()
        {
            // This project has no Unity reference: Application.persistentDataPath is read by name.
            string path = Type.GetType("UnityEngine.Application, UnityEngine")?.GetProperty("persistentDataPath")?.GetValue(null) as string;
            path = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            DriveInfo best = null;
            foreach (DriveInfo d in DriveInfo.GetDrives())
                if (d.IsReady && path.StartsWith(d.RootDirectory.FullName) && (best == null || d.RootDirectory.FullName.Length > best.RootDirectory.FullName.Length))
                    best = d;
            return best;
        }

        /// <summary>Free bytes on the data path's drive.</summary>
        public static long GetAvailableDiskSpace()
        {
            DriveInfo d = Drive();
            return d == null ? 0 : d.AvailableFreeSpace;
        }

        public static void DebugDriveInfos()
        {
            foreach (DriveInfo d in DriveInfo.GetDrives())
                if (d.IsReady)
                    Console.WriteLine("Drive " + d.Name + " " + d.DriveFormat + " free " + d.AvailableFreeSpace + " of " + d.TotalSize);
        }
    }
}
