/*
 * Keeps a record of which packages and libraries are on disk, keyed by MetaHash, with the files
 * each one extracted and the identifiers that still reference it. Every record is also saved as a
 * .meta JSON file in MetaPath, and Awake reloads all of them, so records survive restarts. It also
 * tracks in-flight content downloads: StartRCFContentDownload queues callers per MetaHash, and
 * CacheRCFContent later stores the record and runs every queued success. With USB mode enabled,
 * every existence check reports true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LitJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using UnityEngine;
using UnityEngine.Networking;

namespace TORLAVAN.RCF
{
    public class RCFMetaDataCache : AbstractLoadableProxy
    {
        /// <summary>
        /// Key is MetaHash; holds the records written in this session or read in Awake.
        /// </summary>
        private Dictionary<string, MetaData> metaData = new Dictionary<string, MetaData>();
        /// <summary>
        /// One entry per MetaHash being downloaded; removed by CacheRCFContent or
        /// CancelRCFDownload.
        /// </summary>
        private Dictionary<string, RCFDownload> activeDownloads = new Dictionary<string, RCFDownload>();
       
        private string metaPath;

        public static RCFMetaDataCache instance
        {
            get { return AbstractProxy.GetOrCreateProxy<RCFMetaDataCache>(); }
        }

        [Serializable]
        private class MetaData
        {
            public readonly string MetaHash;
            public readonly List<string> Files;
            /// <summary>
            /// Holds the identifiers of the requests that use this record, copied from the list
            /// passed in; the record is deleted when it empties.
            /// </summary>
            public readonly List<string> ReferenceCount;
            readonly private string fileName;

            public string FileName
            {
                get { return fileName; }
            }

            public void AddUnique(string reference)
            {
                if (!ReferenceCount.Contains(reference))
                {
                    ReferenceCount.Add(reference);
                }
            }

            /// <summary>
            /// Files keeps the passed list itself, while references are copied. The file name is
            /// MetaHash plus .meta with every invalid file name character replaced by an
            /// underscore.
            /// </summary>
            public MetaData(string metaHash, List<string> files, List<string> references)
            {
                MetaHash = metaHash;
                Files = files;
                ReferenceCount = new List<string>(references);
                
                fileName = MetaHash+".meta";
              

                foreach (var ic in System.IO.Path.GetInvalidFileNameChars())
                {
                    fileName = fileName.Replace(ic, '_');
                }

            }
        }
        /// <summary>
        /// Shared by all requests for one MetaHash: Response is that of the first request, and each
        /// later request adds its own success callback and identifier.
        /// </summary>
        public class RCFDownload
        {
            public BackendRequest.FailureResponse Response;
            public List<System.Action> Successes=new List<Action>();
            public List<string> Identifiers=new List<string>();
        }
        /// <summary>
        /// Creates the meta folder if needed and loads every file in it except .DS_Store; a file
        /// that fails to parse is logged and skipped.
        /// </summary>
        protected void Awake()
        {
            metaPath = RCFConstants.MetaPath;
            System.IO.Directory.CreateDirectory(RCFConstants.MetaPath);
            string[] files = System.IO.Directory.GetFiles(RCFConstants.MetaPath);
            for (int i = 0; i < files.Length; i++)
            {
                if (!files[i].EndsWith(".DS_Store"))
                {
                    ReadMeta(files[i]);
                }
            }
        }

        public bool DoesLibraryExist(RCFLibrary library)
        {
            return  Core.USBManager.IsUSBEnabled || metaData.ContainsKey(library.metaHash);
        }

        /// <summary>
        /// Returns true when the caller must start the transfer itself: no entry exists yet, or the
        /// entry was made with another failure response. Either way the caller's success and
        /// identifier are queued. Example: request A with Block creates the entry and gets true;
        /// request B with Block for the same MetaHash gets false and waits for A's download.
        /// </summary>
        public bool StartRCFContentDownload(RCFContent rcf, string identifier, Action success, BackendRequest.FailureResponse response)
        {
            RCFDownload download;
            var active = false;
            if (activeDownloads.ContainsKey(rcf.MetaHash))
            {
                download = activeDownloads[rcf.MetaHash];
                if (response != download.Response)
                {
                    active = true;
                }
                else
                {
                    active = false;
                }
                
            }
            else
            {
                download=new RCFDownload();
                download.Response = response;
                activeDownloads.Add(rcf.MetaHash, download);
                active = true;
            }
           
            download.Successes.Add(success);
            download.Identifiers.Add(identifier);
            return active;
        }
        public bool DoesRCFContentExist(RCFContent rcfContent)
        {
            return Core.USBManager.IsUSBEnabled ||  metaData.ContainsKey(rcfContent.MetaHash);
        }
        /// <summary>
        /// Drops the whole entry, so every success queued for this MetaHash, from any request, will
        /// not run.
        /// </summary>
        public void CancelRCFDownload(RCFContent rcfContent)
        {
            activeDownloads.Remove(rcfContent.MetaHash);
        }

        public bool IsRCFContentFullyDownloaded(RCFContent rcfContent)
        {
            return Core.USBManager.IsUSBEnabled || metaData.ContainsKey(rcfContent.MetaHash);
        }

        public bool DoesImageExist(string path)
        {
            return  Core.USBManager.IsUSBEnabled || FileSystemProxy.instance.Exists(path);
        }

        /// <summary>
        /// In USB mode DoesLibraryExist is true, so nothing is written. Libraries are stored with
        /// no references.
        /// </summary>
        public void CacheLibrary(RCFLibrary library, List<string> files)
        {
            if (!DoesLibraryExist(library))
            {
                MetaData meta = new MetaData(library.metaHash, files, new List<string>());
                metaData.Add(library.metaHash, meta);
                WriteMeta(meta);
            }
        }

        /// <summary>
        /// Acts only when a download entry is still active, so content whose download was cancelled
        /// is not recorded. The entry is removed first; the record is written and the queued
        /// successes run only if no record for this MetaHash exists yet, and the queued identifiers
        /// become its references.
        /// </summary>
        public void CacheRCFContent(RCFContent rcfContent, List<string> files)
        {
            Debug.Log("Caching rcf: " + rcfContent.MetaHash);
            if (activeDownloads.ContainsKey(rcfContent.MetaHash))
            {
                RCFDownload download = activeDownloads[rcfContent.MetaHash];
                activeDownloads.Remove(rcfContent.MetaHash);

                if (!DoesRCFContentExist(rcfContent))
                {
                    MetaData meta = new MetaData(rcfContent.MetaHash, files, download.Identifiers);
                    metaData.Add(rcfContent.MetaHash, meta);
                    WriteMeta(meta);
                    foreach (var s in download.Successes)
                    {
                        s.Invoke();
                    }
                }

            }
        }

        /// <summary>
        /// Builds the JSON by hand with keys MetaHash, Files and Count, where Count holds the
        /// references; each file and reference is URL-escaped so quotes or commas in them cannot
        /// break the format, and ReadMeta unescapes them. Write errors are logged, not thrown.
        /// </summary>
        private static void WriteMeta(MetaData meta)
        {
            StringBuilder json = new StringBuilder("");
            var location = System.IO.Path.Combine(RCFConstants.MetaPath, meta.FileName);
               
            try
            {
                json.Append( "{\"MetaHash\":\"");
                json.Append(meta.MetaHash);
                json.Append("\",\"Files\":[");

                bool first = true;
                for (int i = 0; i < meta.Files.Count; i++)
                {
                    if (!first)
                    {
                        json.Append(",");
                    }
                    first = false;
                    json.Append("\"");
                    json.Append(UnityWebRequest.EscapeURL(meta.Files[i]));
                    json.Append("\"");
           
                }

                json.Append("],\"Count\":[");

                first = true;
                for (int i = 0; i < meta.ReferenceCount.Count; i++)
                {
                    if (!first)
                    {
						json.Append(",");
                    }
                    first = false;
                    json.Append("\"");
                    json.Append(UnityWebRequest.EscapeURL(meta.ReferenceCount[i]));
                    json.Append("\"");
                }
                json.Append("]}");
                FileSystemProxy.instance.WriteAllText( location ,json.ToString());
            }
            catch (Exception e)
            {
                Debug.LogError("Error writing meta file: " + location +
                                        "\n" + json + "\n" + e);
            }
        }

        /// <summary>
        /// A missing MetaHash token, bad JSON or a MetaHash already loaded from another file throws
        /// inside the try, so the file is logged and skipped; the first file loaded for a hash
        /// wins.
        /// </summary>
        void ReadMeta(string fileLocation)
        {
        
            string json = "nothing";
            try
            {
                
                json = FileSystemProxy.instance.ReadAllText(fileLocation, FileSystemProxy.ErrorResponse.Exception);
                JObject rss = JObject.Parse(json);

                var metaHash = rss.SelectToken("$.MetaHash").ToString();

                var files = new List<string>();
                var filesTemp = rss.SelectTokens("$.Files[*]").ToList();
                for (int i = 0; i < filesTemp.Count; i++)
                {
                    files.Add(UnityWebRequest.UnEscapeURL(filesTemp[i].ToString()));
                }

                var referencesTemp = rss.SelectTokens("$.Count[*]");
                var references = new List<string>();
                if (referencesTemp != null)
                {
                    var referencesList = referencesTemp.ToList();
                    for (int i = 0; i < referencesList.Count; i++)
                    {
                        references.Add(UnityWebRequest.UnEscapeURL(referencesList[i].ToString()));
                    }
                }

                var meta= new MetaData(metaHash, files, references);
                metaData.Add(meta.MetaHash, meta);
            }
            catch (Exception e)
            {
                Debug.LogError("Error reading meta file: " + fileLocation +
                               "\n" + json + "\n" + e);
            }
        }

        /// <summary>
        /// Drops identifier from each package's references. Example: references [A, B] and
        /// identifier A leave [B] and the meta file is rewritten; a later call with B empties the
        /// list, and the record, its meta file and its files are deleted. Unknown MetaHashes are
        /// logged and skipped.
        /// </summary>
        public void Delete(IList<RCFContent> rcfDependencies, string identifier)
        {
            for (int i = 0; i < rcfDependencies.Count; i++)
            {
                RCFContent rcf = rcfDependencies[i];
                if (metaData.ContainsKey(rcf.MetaHash))
                {
                    metaData[rcf.MetaHash].ReferenceCount.Remove(identifier);
                    MetaData meta = metaData[rcf.MetaHash];
                    if (meta.ReferenceCount.Count == 0)
                    {
                        Debug.Log("Deleting: " + rcf.MetaHash);
                        DeleteFromMeta(meta);
                    }
                    else
                    {
                        Debug.Log("Skipping delete (ref count: " + meta.ReferenceCount.Count);
                        WriteMeta(meta);
                    }
                }
                else
                {
                    Debug.Log("Not found: " + rcf.MetaHash);
                }
            }
        }

        /// <summary>
        /// Returns a copy of the stored file list, or an empty list when the library is not
        /// recorded.
        /// </summary>
        public List<string> GetFileList(RCFLibrary library)
        {
            List<string> ret = new List<string>();
            if (metaData.ContainsKey(library.metaHash))
            {
                ret.AddRange(metaData[library.metaHash].Files);
            }
            else
            {
                Debug.Log("Not found: " + library.metaHash);
            }
            return ret; 
        }


        /// <summary>
        /// Concatenates the file lists of every recorded package in order; unrecorded ones are
        /// logged and skipped.
        /// </summary>
        public List<string> GetFileList(IList<RCFContent> rcfDependencies)
        {
            List<string> ret = new List<string>();
            for (int i = 0; i < rcfDependencies.Count; i++)
            {
                RCFContent rcf = rcfDependencies[i];
                if (metaData.ContainsKey(rcf.MetaHash))
                {
                    ret.AddRange(metaData[rcf.MetaHash].Files);
                }
                else
                {
                    Debug.Log("Not found: " + rcf.MetaHash);
                }
            }
            return ret;
        }
        /// <summary>
        /// Stops at the first listed file that no longer exists on disk.
        /// </summary>
        public bool IsMetaFilesMissingFiles()
        {
            foreach (KeyValuePair<string,MetaData> md in metaData)
            {
                foreach (var file in md.Value.Files)
                {
                    if (!FileSystemProxy.instance.Exists(file))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Only the .meta file is deleted; the in-memory record stays until the next Awake reloads
        /// the folder. Returns true if at least one meta file was deleted.
        /// </summary>
        public bool DeleteMetaFilesWithMissingFiles()
        {
            bool deletedCorruptedMetaFiles = false;;
            foreach (KeyValuePair<string,MetaData> md in metaData)
            {
                bool missinFiles = false;
                foreach (var file in md.Value.Files)
                {
                    if (!FileSystemProxy.instance.Exists( file))
                    {
                        missinFiles = true;
                    }
                }
                if (missinFiles)
                {
                    var metaFileLocation = System.IO.Path.Combine(metaPath, md.Value.FileName);
                    if (FileSystemProxy.instance.Delete(metaFileLocation))
                    {
                        Debug.LogWarning("Deleting meta file "+metaFileLocation);
                        deletedCorruptedMetaFiles = true;
                    }
                }
            }
            return deletedCorruptedMetaFiles;
        }

        public void DeleteImage(string path)
        {
            FileSystemProxy.instance.Delete(path);
        }
        /// <summary>
        /// The record leaves memory first. If deleting the meta file throws, the listed files are
        /// kept; otherwise each file is deleted in turn, and a failure is logged without stopping
        /// the rest.
        /// </summary>
        void DeleteFromMeta(MetaData meta)
        {
            metaData.Remove(meta.MetaHash);
            List<string> files = meta.Files;
            var metaFileLocation = System.IO.Path.Combine(RCFConstants.MetaPath, meta.FileName);
            try
            {
                FileSystemProxy.instance.Delete(metaFileLocation);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to delete meta file: " + e);
                return;
            }
            

            for (int i = 0; i < files.Count; i++)
            {
                try
                {
                    FileSystemProxy.instance.Delete(files[i]);
                }
                catch (Exception e)
                {
                    Debug.LogError("Failed to delete RCF file: " + e);
                }
            }
        }
    }
}
