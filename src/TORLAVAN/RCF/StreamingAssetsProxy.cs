/*
 * Copies a zip archive out of streaming assets into the RCF cache and extracts it, and provides
 * general zip and unzip helpers. LoadZipFromStreamingAssets reads the bytes in a coroutine, writes
 * them to the Compressed folder, then hands that copy to ZipHelper.Unzip, which deletes it
 * afterwards. ZipHelper reports failures through a DownloadErrorType of DiskFullDuring and removes
 * partial output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Opencoding.CommandHandlerSystem;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using UnityEngine;
using UnityEngine.Networking;

namespace TORLAVAN.RCF
{
  public class StreamingAssetsProxy : global::TORLAVAN.Model.AbstractLoadableProxy
  {
    public static StreamingAssetsProxy instance => global::TORLAVAN.Model.AbstractProxy.GetOrCreateProxy<StreamingAssetsProxy>();

    IEnumerator DownloadFromStreamingAssets(string filePath, System.Action<byte[]> onDownloadComplete)
    {
      byte[] result;
      // Paths with a scheme, such as jar: or http:, are fetched with UnityWebRequest; plain paths
      // are read straight from disk, with a popup on error.
      if (filePath.Contains("://"))
      {
        var www = UnityWebRequest.Get(filePath);
        yield return www.SendWebRequest();
        result = www.downloadHandler.data;
      }
      else
        result = global::TORLAVAN.Model.FileSystemProxy.instance.ReadAllBytes(filePath, FileSystemProxy.ErrorResponse.ShowPopup);

      onDownloadComplete(result);
    }

    public void LoadZipFromStreamingAssets(string zipFileInStreamingAssetsName, string folderToExtractTo, Action<bool> onCompleted)
    {
      // Only the file name is kept, so a name like sub/RCFPlayer.zip is read from the streaming
      // assets root and copied to <cache>/rcf/Compressed/RCFPlayer.zip.
      var compressedPath = Path.Combine(RCFConstants.CompressedPath, Path.GetFileName(zipFileInStreamingAssetsName));
      var filePath = Path.Combine(Application.streamingAssetsPath, Path.GetFileName(zipFileInStreamingAssetsName));
      
      StartCoroutine(DownloadFromStreamingAssets(filePath, result => 
      {
        FileSystemProxy.instance.WriteAllBytes(compressedPath, result);
        ZipHelper.Unzip(compressedPath, folderToExtractTo,
        onError: a =>
        {
          onCompleted(false);
        },  
        onSuccess: f =>
        {
          onCompleted(true);
        });
      }));
    }
  }
  
  public static class ZipHelper
  {
    /// <summary>
    /// Extracts every entry below customPath and passes the written file paths to onSuccess. On any
    /// exception the error is logged, onError gets DiskFullDuring whatever the cause, and the last
    /// entry being written is deleted. When deleteOnCompletion is set, the zip itself is deleted in
    /// both outcomes.
    /// </summary>
    public static void Unzip(string zipPath, string customPath, Action<DownloadManagerError.DownloadErrorType> onError = null, Action<List<string>> onSuccess = null, bool deleteOnCompletion = true)
    {
      Directory.CreateDirectory(customPath);
      var outputFiles = new List<string>();
      
      string targetLocation = customPath;
      string currentFile = "";

      string toDelete = "";
      bool completed = false;
      try
      {
        using (var s = new ZipInputStream(File.OpenRead(zipPath)))
        {
          int size = 2048;
          byte[] data = new byte[2048];
          string fullTargetLocation = Path.GetFullPath(targetLocation);
          // The separator is added so that a sibling folder like <target>-old does not pass the
          // prefix test.
          string targetPrefix = fullTargetLocation.EndsWith(Path.DirectorySeparatorChar.ToString())
            ? fullTargetLocation
            : fullTargetLocation + Path.DirectorySeparatorChar;

          ZipEntry theEntry;
          while ((theEntry = s.GetNextEntry()) != null)
          {
            if (theEntry.Name == string.Empty) continue;
            string entryFullPath = Path.GetFullPath(Path.Combine(targetLocation, theEntry.Name));
            // Entries such as ../x that resolve outside the target folder are logged and skipped
            // instead of written.
            if (entryFullPath != fullTargetLocation && !entryFullPath.StartsWith(targetPrefix, StringComparison.Ordinal))
            {
              Debug.LogWarning("Skipping zip entry outside of extraction folder: " + theEntry.Name);
              continue;
            }
            currentFile = Path.Combine(targetLocation, theEntry.Name);
            toDelete = currentFile;
            if(theEntry.IsDirectory)
            {
              Directory.CreateDirectory(currentFile);
            }
            else
            {
              FileSystemProxy.instance.EnsureFolder(currentFile);
              using (var fs = new FileStream(currentFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
              {

                // Copies the entry in 2048-byte chunks until Read returns 0 at the end of the
                // entry.
                while ((size = s.Read(data, 0, data.Length)) > 0)
                {
                  fs.Write(data, 0, size);
                }
              }
              outputFiles.Add(currentFile);
            }
          }
        }
        // onSuccess runs inside the try, so an exception it throws is treated as an unzip failure.
        if (onSuccess != null) 
          onSuccess(outputFiles);
        completed = true;
      }
      catch (Exception e)
      {
        Debug.LogError("Unzipping failed. from: " + zipPath + " file: " + currentFile + "\n" + e);
        Analytics.AnalyticsTrackerProxy.instance.TrackDiscSpaceError("Unzipping failed");
      }

      if (!completed)
      {
        if (onError != null)
        {
          Debug.LogError(onError.Target + " " + onError.Target.GetType() + " " + onError.Method.Name);
          onError(DownloadManagerError.DownloadErrorType.DiskFullDuring);
        }
        
        // toDelete holds only the most recent entry; files extracted earlier stay on disk.
        if (File.Exists(toDelete) || Directory.Exists(toDelete))
        {
          if ((File.GetAttributes(toDelete) & FileAttributes.Directory) == FileAttributes.Directory)
            Directory.Delete(toDelete, true);
          else File.Delete(toDelete);
        }
      }

      if (deleteOnCompletion) File.Delete(zipPath);
    }
    
    /// <summary>
    /// Writes each input file as an entry named prefixRelativePath plus its relative path, stamped
    /// with the current time. An existing output file is truncated first; on failure the partial
    /// zip is deleted and onError gets DiskFullDuring.
    /// </summary>
    public static void Zip(string outputZipPath, IEnumerable<IRCFContentPath> inputFiles, Action<DownloadManagerError.DownloadErrorType> onError = null, Action onSuccess = null, string prefixRelativePath = "")
    {
      string currentFile = "";
      Stream outputStream = null;
      try
      {
        if (!File.Exists(outputZipPath))
        {
          outputStream = File.Create(outputZipPath);
        }
        else
        {
          outputStream = new FileStream(outputZipPath, FileMode.Truncate, FileAccess.Write);
        }
        byte[] buffer = new byte[4096];
        using (ZipOutputStream zipStream = new ZipOutputStream(outputStream))
        {
          foreach (var file in inputFiles)
          {
            currentFile = file.AbsolutePath;
            var entry = new ZipEntry(prefixRelativePath + file.RelativePath) {DateTime = DateTime.Now};
            zipStream.PutNextEntry(entry);
            using (var fs = File.OpenRead(file.AbsolutePath))
            {
              int sourceBytes = 1;
              while (sourceBytes > 0)
              {
                // The last pass reads 0 bytes and writes nothing, which ends the loop.
                sourceBytes = fs.Read(buffer, 0, buffer.Length);
                zipStream.Write(buffer, 0, sourceBytes);
              }
            }
          }
        }
        onSuccess?.Invoke();
      }
      catch (Exception e)
      {
        Debug.LogError("ERROR ZIPPING!: to: " + outputZipPath + " current file: " + currentFile + "\n" + e);
        // The stream is closed before deletion so the file is not still held open.
        outputStream?.Dispose();
        if(File.Exists(outputZipPath)) File.Delete(outputZipPath);
        if (onError != null) onError(DownloadManagerError.DownloadErrorType.DiskFullDuring);
      }
    }
  }
}
