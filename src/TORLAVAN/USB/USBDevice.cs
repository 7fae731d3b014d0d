/*
 * Returns the free bytes on the ready drive whose root is the longest prefix of the given path.
 * Both the path and each drive root first pass through ValidateEndOfDirectorySeperator, and
 * backslashes become forward slashes. Taking the longest match lets a nested mount win over its
 * parent drive. It returns -1 when no ready drive matches.
 */
using TORLAVAN.Model;
using UnityEngine.Events;
using System;
using System.IO;

namespace TORLAVAN.USB
{
    public class USBDevice
    {
		public static long GetAvailableSize(string driveName)
		{
            string validatedDriveName = FileSystemProxy.instance.ValidateEndOfDirectorySeperator(driveName).Replace('\\', '/');
            long bestFreeSpace = -1;
            int bestLength = -1;
            foreach (var drive in DriveInfo.GetDrives())
            {
                string driveString = FileSystemProxy.instance.ValidateEndOfDirectorySeperator(drive.Name).Replace('\\', '/');
                if (drive.IsReady && validatedDriveName.StartsWith(driveString) && driveString.Length > bestLength)
                {
                    bestFreeSpace = drive.TotalFreeSpace;
                    bestLength = driveString.Length;
                }
            }
			return bestFreeSpace;
		}
    }
}
