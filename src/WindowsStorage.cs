/**
 * To use this class get the value of:- 
 * 
 * FreeBytesAvailable
 * TotalNumberOfBytes
 * TotalNumberOfFreeBytes
 */
using System;
using System.Runtime.InteropServices;

using UnityEngine;

/// <summary>
/// Reports space on drive C: only, through a Windows-only native call.
/// </summary>
public class WindowsStorage
{
	/**
     * This imports the kernel32.dll file which has the built in method
     * for retrieving the disk space information.
     * @see https://msdn.microsoft.com/en-us/library/windows/desktop/aa364937(v=vs.85).aspx
     */
	[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
	static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

	private static ulong _freeBytesAvailable = 0;
	private static ulong _totalNumberOfBytes = 0;
	private static ulong _totalNumberOfFreeBytes = 0;

	/// <summary>
	/// Every read queries the disk again, so reading all three values makes three calls.
	/// </summary>
	public static ulong FreeBytesAvailable
	{
		get
		{
			GatherDiskInfo();
			return _freeBytesAvailable;
		}
		private set { }
	}

	public static ulong TotalNumberOfBytes
	{
		get
		{
			GatherDiskInfo();
			return _totalNumberOfBytes;
		}
		private set { }
	}

	public static ulong TotalNumberOfFreeBytes
	{
		get
		{
			GatherDiskInfo();
			return _totalNumberOfFreeBytes;
		}
		private set { }
	}

	private static void GatherDiskInfo()
	{
		if (!GetDiskFreeSpaceEx(@"C:\", out _freeBytesAvailable, out _totalNumberOfBytes, out _totalNumberOfFreeBytes))
		{

			// GetLastWin32Error is meaningful here because the import sets SetLastError.
			Debug.LogWarning(String.Format("Error occurred: {0}", Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error()).Message));
		}
	}
}
