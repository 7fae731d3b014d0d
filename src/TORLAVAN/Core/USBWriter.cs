/*
 * Copies a compressed content file and a set of RCF files into a USB drive folder. Any file
 * already at a destination is deleted first, and every copy runs through USBProxy's
 * exception-handling wrapper.
 */
using System.Collections.Generic;
using TORLAVAN.Model;

namespace TORLAVAN.Core {
    public class USBWriter{
        
        public static void CopyContent(string usbDriveFolderPath, string compressedFileName, string compressedFileLocalPath, System.Action OnComplete)
        {
            // Plain concatenation, so usbDriveFolderPath must already end with a separator.
            var compFilePath = usbDriveFolderPath + "compressed_content/" + compressedFileName;
            if (FileSystemProxy.instance.Exists(compFilePath))
            {
                FileSystemProxy.instance.Delete(compFilePath);
            }
            // With ErrorResponse.Exception a failed copy throws, and OnComplete is then not
            // invoked: the USB write is cancelled with its error popup instead.
            USBProxy.instance.CanThrowExceptionFunction(() =>
            {
                FileSystemProxy.instance.Copy(compressedFileLocalPath, compFilePath, FileSystemProxy.ErrorResponse.Exception);
                OnComplete.Invoke();
            });
        }

        public static void CopyRCFVersions(string usbDriveFolderPath, IEnumerable<IRCFContentPath> filePaths, System.Action onComplete)
        {
            foreach (var rcfFilePath in filePaths)
            {
                // Each file keeps its relative path under content/rcf on the drive.
                var rcfDestination = usbDriveFolderPath + "/content/rcf/" + rcfFilePath.RelativePath;
                if (FileSystemProxy.instance.Exists(rcfDestination))
                {
                    FileSystemProxy.instance.Delete(rcfDestination);
                }

                USBProxy.instance.CanThrowExceptionFunction(() =>
                {
                    FileSystemProxy.instance.Copy(rcfFilePath.AbsolutePath, rcfDestination, FileSystemProxy.ErrorResponse.Exception);
                });
            }
            // Called once after the loop, not once per file.
            onComplete.Invoke();
        }
    }
}
