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
            foreach (var drive in DriveInfo.GetDrives())
            {
                string driveString = FileSystemProxy.instance.ValidateEndOfDirectorySeperator(drive.Name).Replace('\\', '/');
                if (drive.IsReady && validatedDriveName.StartsWith(driveString))
                {
                    return drive.TotalFreeSpace;
                }
            }
			return -1;
		}
    }
}
