/*
 * Returns the USB staging folder under the application's cache data path, creating it through
 * USBProxy's exception-handling wrapper first.
 */
using System.IO;
using TORLAVAN.Model;


namespace TORLAVAN.Core {
    public class USBDirectory {
        public static string GetTempUsbDirectoryPath() {
            var tempUsbDirectory = ApplicationProxy.instance.CacheDataPath + "/USB/";
            USBProxy.instance.CanThrowExceptionFunction(() => {
                Directory.CreateDirectory(tempUsbDirectory);
            });

            return tempUsbDirectory;
        }
    }
}
