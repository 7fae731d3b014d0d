using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Data.Users;
using TORLAVAN.Model.Services;
using TORLAVAN.RCF;
using TORLAVAN.Subscription;
using TORLAVAN.USBSubscription;
using UnityEngine;

namespace TORLAVAN.Core {
    public class USBManager {

        public const string USB_SUBSCRIPTION_FILE_NAME = "usbsubscriptions.dat";

        public static bool IsUSBEnabled
        {
#if OFFLINE_KIOSK
             get { return true; } 
#else
             get { return false; } 
#endif
        }
        private static Dictionary<SubscriptionVO, CourseVO> subscriptionToCourseCache = new Dictionary<SubscriptionVO, CourseVO>();

        public static string GetManifestFullPath()
        {
            return ApplicationProxy.instance.ContentDataPath + GetManifestFolderPath();
        }

        public static string GetManifestFolderPath()
        {
            return Path.DirectorySeparatorChar + ManifestManager.ManifestFolderName + Path.DirectorySeparatorChar;
        }

        public static string GetUSBManifestFullPath()
        {
            return GetManifestFullPath() + USB_SUBSCRIPTION_FILE_NAME;
        }

        public static string GetUSBManifestFolderPath()
        {
            return GetManifestFolderPath() + USB_SUBSCRIPTION_FILE_NAME;
        }

        public static bool RetriveUSBSubscriptions(out JToken usbSubscriptions)
        {
            var textData = ReadData(GetUSBManifestFullPath());
            var jsonData = "";
            if (!string.IsNullOrEmpty(textData))
            {
                jsonData = DecodeData(textData);
            }

            return jsonData.TryParse(out usbSubscriptions);
        }

        private static string ReadData(string path)
        {
            if (!FileSystemProxy.instance.Exists(path))
            {
                DebugUtility.LogError("File not found");
                return null;
            }

            var data = FileSystemProxy.instance.ReadAllText(path, FileSystemProxy.ErrorResponse.Ignore);
            return data;
        }
        
        private static string DecodeData(string textData)
        {
            return Base64Proxy.Base64Decode(textData);
        }

        public static List<string> GatherFilesFromSubscriptions(IList<SubscriptionVO> subscriptions)
        {
            var filesInSubscription = new List<string>();
            var allRCF = new List<RCFContent>();
            foreach (var subscription in subscriptions)
            {
                var course = GetOrCacheSubscriptionToCourse(subscription);
                if (course == null)
                {
                    continue;
                }
                allRCF.AddRange(RCFProxy.instance.GetUniqueDependencies(course));
                
                for( var j = 0; j < course.Libraries.Count; j++)
                {
                    filesInSubscription.AddRange( RCFMetaDataCache.instance.GetFileList(course.Libraries[j]));
                }
                filesInSubscription.AddRange(RCFProxy.GetAllImageDependencies(course));
            }
            filesInSubscription.AddRange(RCFMetaDataCache.instance.GetFileList(allRCF));
            return filesInSubscription;
        }

        public static CourseVO GetOrCacheSubscriptionToCourse(SubscriptionVO subscription, PlatformType[] platforms = null)
        {
            if (subscriptionToCourseCache.ContainsKey(subscription))
            {
                return subscriptionToCourseCache[subscription];
            }

            var course = ManifestManager.GetCourseForSubscription(subscription, platforms);

            subscriptionToCourseCache[subscription] = course;

            return course;
        }

        public static long EstimateContentSize(IList<string> files)
        {
            long estimatedContentSize = 0;
            foreach (var file in files)
            {
                estimatedContentSize += FileSystemProxy.instance.FileSize(file);
            }

            return estimatedContentSize;
        }

        public static void StartUSBWriting()
        {
            USBProxy.instance.InstallerProgress = 0;
            USBProxy.instance.InstallerWrittingDone = false;
            USBProxy.instance.InstallerDescription = "Preparing";

            USBProxy.instance.ContentWrittingDone = false;
            USBProxy.instance.ContentProgress = 0;
            USBProxy.instance.ContentDescription = "Preparing";
            USBProxy.instance.FilesCopied = 0;
            USBProxy.instance.StartTime = DateTime.Now;
            USBDownloadProxy.instance.ValidateUSBInstaller();
            USBWriteProxy.instance.CreateUSBInstallation();
        }

        public static void PrepareClassesAndSubscriptions(JToken usbSubscriptions, out Dictionary<string, ClassVO> classList, out List<SubscriptionVO> subscriptionList)
        {
            classList = new Dictionary<string, ClassVO>();
            subscriptionList = new List<SubscriptionVO>();
            
            for (var i = 0; i < usbSubscriptions.Count(); i++) {
                var subscription = FakeSubscription.CreateSubscription(usbSubscriptions[i], i);
                subscriptionList.Add(subscription);

                var teacherID = subscription.Bundle.FirstOrDefault().ID;
                var @class = FindClass(classList, teacherID);
                if (@class == null) {
                    var className = "FakeClass" + subscription.Bundle?.FirstOrDefault()?.ID;
                    var description = subscription.Bundle?.FirstOrDefault()?.DisplayName;

                    @class = new ClassVO(
                            className,
                            description,
                            DateTime.Now,
                            DateTime.Now.AddYears(1000),
                            "class");

                    classList.Add(teacherID, @class);
                }

                @class.AddSubscription(subscription);
            }
        }
        
        private static  ClassVO FindClass(Dictionary<string, ClassVO> classList, string key)
        {
            if (classList.ContainsKey(key))
            {
                return classList[key];
            }

            return null;
        }

        public static void ActivateUser(string id, string username)
        {
            // teacher account. This is a bit hacky, but we need to create any account
            BackendProxy.instance.GotoUSBMode();
            var user = TeacherVO.CreateTeacher(id, username);
            UserProxy.instance.ForceSetUser(user);
            UserProxy.instance.DispatchLoaded();
            ClassProxy.instance.DispatchLoaded();
            ContentDownloadProxy.instance.Disable();
            SubscriptionProxy.instance.DispatchLoaded();
        }
        
        public static void ClearAll(){
            subscriptionToCourseCache.Clear();
        }
    }
}
