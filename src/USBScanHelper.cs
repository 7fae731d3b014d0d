/*
 * Finds USB drives and reports each one's caption, device ID, serial number, size and mount path.
 * ScanUSBs runs only the Linux scan, which starts a bundled usb_table program and reads one
 * semicolon-separated line per drive. The Windows scan chains three WMIC queries: a fixed-width
 * disk table picks out USB disks, then disk-to-partition and partition-to-logical-disk listings
 * carry each disk's record forward until its drive letter is stored as Path. Each per-line failure
 * is logged and that line skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Debug = UnityEngine.Debug;

public class USBScanHelper
{
    /// <summary>
    /// Reads one column from a fixed-width table row. The column starts where " name " appears in
    /// the header and runs to the next header name; trailing spaces and all backslashes are
    /// dropped. For header "Name  Size  Type" and row "disk  512   USB", Size starts at 6, and the
    /// last non-space before T at 12 is at 8, so the result is 512. An unknown name, or one at the
    /// very start of the header, gives an empty string.
    /// </summary>
    private static string GetValueFromIndexer(string indexer, string data, string valueName)
    {
        int startIndex = indexer.IndexOf(" " + valueName + " ", StringComparison.OrdinalIgnoreCase);
        bool firstSpaceFound = false;
        if(startIndex == -1)
        {
            return "";
        }

        // Skip the matched leading space so startIndex is the first letter of the column name,
        // which is also where its values start in each row.
        startIndex++;
        int endIndex = startIndex;
        for(int i = startIndex; i < indexer.Length; i++)
        {
            // End of data
            if(endIndex > data.Length)
            {
                return "";
            }

            // The first space in the header ends the column name; after it, the next non-space
            // header character marks where the following column begins.
            if(!firstSpaceFound && indexer[i] == ' ')
            {
                firstSpaceFound = true;
            }

            if(firstSpaceFound && indexer[i] != ' ')
            {
                break;
            }

            // endIndex follows the last non-space row character, trimming padding; a row shorter
            // than the header can make data[i] throw, which callers catch.
            if(data[i] != ' ')
            {
                endIndex = i + 1;
            }

        }
        return data.Substring(startIndex, endIndex - startIndex).Replace("\\", "");
    }

    /// <summary>
    /// Returns the text between the first two double quotes with every backslash removed, or an
    /// empty string when fewer than two quotes exist; for a="x\y" b="z" it returns xy.
    /// </summary>
    private static string GetValueBetweenQuotes(string data)
    {
        int indexOfFirstQuote = -1; // the index of the first quote from data's start
        int indexOfLastQuote = -1; // the index of the second quote from the first one
        for(int i = 0; i < data.Length; i++)
        {
            if(data[i] == '\"')
            {
                // Determine where index of first quote is
                if(indexOfFirstQuote == -1)
                {
                    indexOfFirstQuote = i + 1;
                }
                else if(indexOfLastQuote == -1)
                {
                    indexOfLastQuote = i;
                    break;
                }
            }
        }

        if(indexOfFirstQuote != -1 && indexOfLastQuote != -1)
        {
            return data.Substring(indexOfFirstQuote, indexOfLastQuote - indexOfFirstQuote).Replace("\\", "");
        }

        return "";
    }

    /// <summary>
    /// Returns the rest of the line after the first occurrence of name, without the newline, or an
    /// empty string if name is absent or no newline follows; for "Serial: 42\n" and "Serial: " it
    /// returns 42.
    /// </summary>
    private static string GetValueFromMultilineString(string data, string name)
    {
        int lineStart = data.IndexOf(name);
        if(lineStart != -1)
        {
            lineStart += name.Length;
            string singleLine = data.Substring(lineStart);
            int lineEnd = singleLine.IndexOf('\n');
            if(lineEnd != -1)
            {
                return singleLine.Substring(0, lineEnd);
            }
        }
        return "";
    }

    /// <summary>
    /// Runs a bash command in the /bin/ folder
    /// </summary>
    /// <param name="arguments"></param>
    /// <param name="workingDirectory"></param>
    /// <returns></returns>
    private static string RunLinuxBash(string arguments, string workingDirectory = "/")
    {
        // Prefixes -c so bash runs arguments as a command, then returns its standard output.
        return RunLinuxApplication("/bin/bash", "-c " + arguments, workingDirectory);
    }

    /// <summary>
    /// Runs a command of a certain application
    /// </summary>
    /// <param name="application"></param>
    /// <param name="arguments"></param>
    /// <param name="workingDirectory"></param>
    /// <returns></returns>
    private static string RunLinuxApplication(string application, string arguments, string workingDirectory = "/")
    {
        ProcessStartInfo startInfo = new ProcessStartInfo(application);
        startInfo.WorkingDirectory = workingDirectory;
        startInfo.UseShellExecute = false;
        startInfo.RedirectStandardOutput = true;
        startInfo.Arguments = arguments;

        System.Diagnostics.Process process = new Process { StartInfo = startInfo };
        process.Start();

        // Reading all output before WaitForExit avoids the known deadlock where the child blocks
        // on a full pipe while the parent waits for it to exit.
        string output = process.StandardOutput.ReadToEnd();
        
        process.WaitForExit();
        process.Close();
        process.Dispose();

        return output;
    }

    /// <summary>
    /// Each output line is expected as caption;path;serial;size and becomes a record with interface
    /// USB and an empty device ID.
    /// </summary>
    private static List<DriveInfo> LinuxScanUSBs()
    {
        List<DriveInfo> usbList = new List<DriveInfo>();

        try
        {
            // usb_table is run from the Plugins folder under the data path, with that folder as
            // working directory.
            string appPath = UnityEngine.Application.dataPath + "/Plugins/";
            string filepath = appPath + "usb_table";
            Debug.Log("Is 64bit OS: " + Environment.Is64BitOperatingSystem);

            string usbLocations = RunLinuxApplication(filepath, "", appPath);
            Debug.Log(usbLocations);
            string[] usbLocs = usbLocations.Split('\n');
            
            foreach(string usbInfo in usbLocs)
            {
                try
                {
                    // A line with fewer than four fields, such as the empty one after the final
                    // newline, throws on the index and is only logged, so it adds no drive.
                    string[] usbData = usbInfo.Split(';');
                    long size = 0; // 4007729152 = 4GB, 15011767296 = 16GB, 256060514304 = 256GB
                    long.TryParse(usbData[3], out size);

                    DriveInfo driveInfo = new DriveInfo(usbData[0], "", "USB", usbData[2], size);
                    driveInfo.SetPath(usbData[1]);
                    usbList.Add(driveInfo);
                }
                catch(Exception e)
                {
                    UnityEngine.Debug.LogWarning(e.ToString());
                }
            }
        }
        catch(Exception e)
        {
            // Returns the list as collected so far, which is empty if the program could not be
            // run.
            UnityEngine.Debug.LogWarning(e.ToString());
        }

        return usbList;
    }

    private static string RunWindowsCMD(string arguments)
    {
        var process = new System.Diagnostics.Process();
        var startInfo = new ProcessStartInfo("cmd.exe", "/C " + arguments);
        startInfo.RedirectStandardOutput = true;
        startInfo.UseShellExecute = false;
        startInfo.CreateNoWindow = true;
        process.StartInfo = startInfo;
        process.Start();
        string result = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return result;
    }

    private static List<DriveInfo> WindowsScanUSBs()
    {
        string[] data = RunWindowsCMD("WMIC diskdrive").Split('\n');
        string rawDiskHeader = data[0];
        List<DriveInfo> usbList = new List<DriveInfo>();
        Dictionary<string, DriveInfo> diskDriveID = new Dictionary<string, DriveInfo>();
        Dictionary<string, DriveInfo> diskPartitionsID = new Dictionary<string, DriveInfo>();
        // Starting at 1 skips the header; blank or malformed rows either fail the USB test or
        // throw and are logged.
        for(int i = 1; i < data.Length; i++)
        {
            string RawDisk = data[i];
            try
            {
                // Get the device name of the disk
                string name = GetValueFromIndexer(rawDiskHeader, RawDisk, "Caption");
                // Get the device ID
                string deviceID = GetValueFromIndexer(rawDiskHeader, RawDisk, "DeviceID");
                // Get the disk interface name (USB, Floppy, Tertiary, etc...)
                string interfaceType = GetValueFromIndexer(rawDiskHeader, RawDisk, "InterfaceType");
                // Get the serial number
                string serialNumber = GetValueFromIndexer(rawDiskHeader, RawDisk, "SerialNumber");
                // Get the size of the device
                string sizeString = GetValueFromIndexer(rawDiskHeader, RawDisk, "Size");
                long size = 0;     // 4007729152 = 4GB, 15011767296 = 16GB, 256060514304 = 256GB
                long.TryParse(sizeString, out size);

                // Only USB disks are kept, and a repeated device ID keeps its first record;
                // diskDriveID later links partitions back to these records.
                if(!diskDriveID.ContainsKey(deviceID) &&
                    interfaceType.Equals("USB", StringComparison.OrdinalIgnoreCase))
                {
                    DriveInfo driveInfo = new DriveInfo(name, deviceID, interfaceType, serialNumber, size);
                    diskDriveID.Add(deviceID, driveInfo);
                    // Add item to list
                    usbList.Add(driveInfo);
                }
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogWarning(e.ToString());
            }
        }

        // Each association line names a disk or a partition; a disk line sets partitionDriveInfo,
        // and the partition lines after it are attributed to that disk until the next disk line.
        string[] partitionQueryResults = RunWindowsCMD("WMIC diskdrive Assoc /assocclass:Win32_DiskDriveToDiskPartition").Split('\n');
        DriveInfo partitionDriveInfo = null;
        for(int i = 0; i < partitionQueryResults.Length; i++)
        {
            string partitionQueryResult = partitionQueryResults[i];
            try
            {
                var indexDevice = partitionQueryResult.IndexOf("Win32_DiskDrive");
                var indexPartition = partitionQueryResult.IndexOf("Win32_DiskPartition");

                if(indexDevice != -1)
                {
                    // When a line names both classes, whichever is written first decides which
                    // branch runs.
                    if(indexDevice < indexPartition || indexPartition == -1)
                    {
                        // Both helpers strip every backslash, so the quoted ID here and the one
                        // read from the table compare without their escape characters.
                        string driveID = GetValueBetweenQuotes(partitionQueryResult);
                        if(diskDriveID.ContainsKey(driveID))
                        {
                            partitionDriveInfo = diskDriveID[driveID];
                        }
                        else
                        {
                            // A disk not kept as USB clears the current disk, so its partitions
                            // are not attributed to an earlier USB disk.
                            partitionDriveInfo = null;
                        }
                    }
                }

                if(indexPartition != -1)
                {
                    if(indexPartition < indexDevice || indexDevice == -1)
                    {
                        string partitionID = GetValueBetweenQuotes(partitionQueryResult);
                        if(partitionDriveInfo != null &&
                            !diskPartitionsID.ContainsKey(partitionID))
                        {
                            diskPartitionsID[partitionID] = partitionDriveInfo;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogWarning(e.ToString());
            }
        }

        // The same pairing repeats one level down: partition lines select a USB disk record, and
        // the logical disk lines after them supply its drive letter as Path.
        string[] logicalDiskQueryResults = RunWindowsCMD("WMIC partition assoc /assocclass:Win32_LogicalDiskToPartition").Split('\n');
        partitionDriveInfo = null;
        for(int i = 0; i < logicalDiskQueryResults.Length; i++)
        {
            string logicalDiskQueryResult = logicalDiskQueryResults[i];
            try
            {
                var indexPartition = logicalDiskQueryResult.IndexOf("Win32_DiskPartition");
                var indexLogicalDisk = logicalDiskQueryResult.IndexOf("Win32_LogicalDisk");

                if(indexPartition != -1)
                {
                    if(indexPartition < indexLogicalDisk || indexLogicalDisk == -1)
                    {
                        string partitionID = GetValueBetweenQuotes(logicalDiskQueryResult);
                        if(diskPartitionsID.ContainsKey(partitionID))
                        {
                            partitionDriveInfo = diskPartitionsID[partitionID];
                        }
                        else
                        {
                            partitionDriveInfo = null;
                        }
                    }
                }

                if(indexLogicalDisk != -1)
                {
                    if(indexLogicalDisk < indexPartition || indexPartition == -1)
                    {
                        string path = GetValueBetweenQuotes(logicalDiskQueryResult);
                        if(partitionDriveInfo != null)
                        {
                            // A disk with several partitions or volumes can receive several paths;
                            // the last one is kept, and a differing earlier one only causes a
                            // warning.
                            if(partitionDriveInfo.Path != null && partitionDriveInfo.Path != path)
                            {
                                Debug.LogWarning("Drive letter was not the same!");
                            }

                            partitionDriveInfo.SetPath(path);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogWarning(e.ToString());
            }
        }
        return usbList;
    }

    /// <summary>
    /// Describes one drive; every field except Path is fixed at construction, and Path is filled in
    /// later by the scans or stays null.
    /// </summary>
    public class DriveInfo
    {
        public string Caption { get; }
        public string DeviceID { get; }
        public string InterfaceType { get; }
        public string SerialNumber { get; }
        public long Size { get; }
        public string Path { get; set; }

        public DriveInfo (string caption, string deviceID, string interfaceType, string serialNumber, long size)
        {
            Caption = caption;
            DeviceID = deviceID;
            InterfaceType = interfaceType;
            SerialNumber = serialNumber;
            Size = size;
        }

        public void SetPath(string path)
        {
            Path = path;
        }
    }

    /// <summary>
    /// Only the Linux scan is used here; the empty list created first is replaced by its result,
    /// which is then logged drive by drive.
    /// </summary>
    public static List<DriveInfo> ScanUSBs()
    {
        List<DriveInfo> usbList = new List<DriveInfo>();
        usbList = LinuxScanUSBs();

        Debug.Log("--- USBScanList ---");
        foreach(DriveInfo drive in usbList)
            Debug.Log("USB: " + drive.Caption + "; Path: " + drive.Path + "; ID: " + drive.DeviceID + "; SerialID: " + drive.SerialNumber + ";");
        return usbList;
    }
}
