using TORLAVAN.Model;
using TORLAVAN.RCF;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace TORLAVAN.Core
{
    public class ContentCompressor
    {
        /// <summary>
        /// Any existing archive is deleted first. Zipping runs on a new thread, so OnSuccess runs
        /// on that thread and must not call Unity APIs that need the main thread. A failed zip
        /// cancels the USB write with its error popup instead.
        /// </summary>
        public static void Compress(IEnumerable<IRCFContentPath> filePaths, string compressToPath, Action OnSuccess, string prefixRelativePath = "")
        {
            if (FileSystemProxy.instance.Exists(compressToPath))
            {
                FileSystemProxy.instance.Delete(compressToPath);
            }

            if (!FileSystemProxy.instance.Exists(compressToPath))
            {
                USBProxy.instance.CanThrowExceptionFunction(() =>
                {
                    new Thread(() =>
                    {
                        // Zip it
                        ZipHelper.Zip(compressToPath, filePaths, (error) =>
                            {
                                // Handed to the main thread, where USBProxy cancels the write and
                                // opens its error popup.
                                MainThreadCallbackService.instance.SubscribeCallback(() =>
                                    USBProxy.instance.CanThrowExceptionFunction(() => throw new System.IO.IOException("Zipping failed: " + error)));
                            },
                            () =>
                            {
                                OnSuccess();
                            }
                            ,prefixRelativePath);
                    }).Start();
                });
            }
            else
            {
                OnSuccess();
            }
        }
    }
}
