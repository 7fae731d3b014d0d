/*
 * Wraps System.IO for the rest of the app behind one proxy instance. It covers existence, size and
 * deletion checks, copying, moving, and reading and writing whole files, plus two coroutines that
 * write or copy in chunks and yield a frame whenever a time budget runs out. Write paths call
 * EnsureFolder or EnsureFile first so that parent directories exist. Read, Copy and Move take an
 * ErrorResponse and pass failures to HandleErrorResponse, which ignores, logs or rethrows them;
 * after an ignored failure the reads return empty results. Disk-space shortfalls and failed text
 * saves are reported to the analytics tracker.
 */
using Analytics;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
namespace TORLAVAN.Model
{
    public class FileSystemProxy : AbstractLoadableProxy
    {
        /// <summary>
        /// Callback for CopyAllBytesInterval, which receives the fraction of source bytes copied so
        /// far.
        /// </summary>
        public delegate void UpdateAction(float progress);
        public static FileSystemProxy instance {get{return GetOrCreateProxy<FileSystemProxy>();}}

        /// <summary>
        /// Chooses how HandleErrorResponse treats a failure in the Read methods, Copy and Move:
        /// Exception rethrows to the caller, LogErrorAndIgnore logs it, and the other values let
        /// the call return quietly.
        /// </summary>
        public enum ErrorResponse
        {
            Ignore,
            LogErrorAndIgnore,
            ShowPopup,
            Exception
        }

        /// <summary>
        /// True only when free space is strictly greater than size, so an exact match counts as too
        /// little; a shortfall is also reported to analytics.
        /// </summary>
        public bool HasEnoughDiskSpace(long size)
        {
            bool diskSpace = GetDiskSpaceAvailable() > size;
            if (!diskSpace)
            {
                AnalyticsTrackerProxy.instance.TrackDiscSpaceError("No enough disk space");
            }
            return diskSpace;
        }
        
        public long GetDiskSpaceAvailable()
        {
            return SimpleDiskUtils.DiskUtils.GetAvailableDiskSpace();
        }
        
        public void DebugDiskDriveInfos()
        {
            SimpleDiskUtils.DiskUtils.DebugDriveInfos();
        }

        /// <summary>
        /// Appends the platform separator unless the path already ends with it, e.g. "data/cache"
        /// becomes "data/cache/" where the separator is '/', while "data/cache/" comes back
        /// unchanged.
        /// </summary>
        public string ValidateEndOfDirectorySeperator(string path)
        {
            return path.EndsWith(Path.DirectorySeparatorChar + "") ? path : path + Path.DirectorySeparatorChar; 
        }
        
        /// <summary>
        /// The FileStream(path, FileMode) constructor asks for read/write access and shares only
        /// reading, so a handle held by another writer, missing permissions or any other exception
        /// gives true. A path with no file gives false.
        /// </summary>
        public bool IsFileLocked(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    new FileStream(path, FileMode.Open).Dispose();
                }
                
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }
        
        public bool Exists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>
        /// Returns 0 for a missing file and for a directory path, since File.Exists is false for
        /// directories.
        /// </summary>
        public long FileSize(string path)
        {
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }
        
        /// <summary>
        /// Directories are removed recursively with their contents; returns false only when nothing
        /// exists at the path.
        /// </summary>
        public bool Delete(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            else if (File.Exists(path))
            {
                File.Delete(path);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Recursively sums the byte lengths of all files under the directory, visiting subfolders
        /// first; a missing directory makes Directory.GetDirectories throw.
        /// </summary>
        public long GetDirectorySize(string directory)
        {
            long directorySize = 0;
            foreach (string subDirectory in Directory.GetDirectories(directory))
            {
                    directorySize += GetDirectorySize(subDirectory);
            }
            DirectoryInfo directoryInfo = new DirectoryInfo(directory);
            foreach (FileInfo fileInfo in directoryInfo.GetFiles())
            {
                    directorySize += fileInfo.Length;
            }
            return directorySize;
        }

        /// <summary>
        /// File.Copy is called without overwrite, so an existing destination raises an IOException
        /// that goes to HandleErrorResponse like any other failure.
        /// </summary>
        public void Copy(string sourcePath, string destinationPath, ErrorResponse response)
        {
            if (File.Exists(sourcePath))
            {
                EnsureFolder(destinationPath);
                try
                {
                    File.Copy(sourcePath, destinationPath);
                }
                catch (Exception e)
                {
                    HandleErrorResponse(response, e);
                }
            }
            else
            {
                HandleErrorResponse(response, new FileNotFoundException(sourcePath));
            }
        }

        /// <summary>
        /// As with Copy, an existing destination file makes File.Move fail, and that failure goes
        /// to HandleErrorResponse.
        /// </summary>
        public void Move(string sourcePath, string destinationPath, ErrorResponse response)
        {
            if (File.Exists(sourcePath))
            {
                EnsureFolder(destinationPath);
                try
                {
                    File.Move(sourcePath, destinationPath);
                }
                catch (Exception e)
                {
                    HandleErrorResponse(response, e);
                }
            }
            else
            {
                HandleErrorResponse(response, new FileNotFoundException(sourcePath));
            }
        }

        /// <summary>
        /// Unlike the byte and line writers, this one catches failures of the write itself and
        /// reports them to analytics instead of throwing; EnsureFolder runs outside the try, so its
        /// exceptions still reach the caller.
        /// </summary>
        public void WriteAllText(string path, string data)
        {
            EnsureFolder(path);
            try
            {
                File.WriteAllText(path, data);
            }
            catch (Exception)
            {
                AnalyticsTrackerProxy.instance.TrackDiscSpaceError("File save failed");

            }
        }

        /// <summary>
        /// Nothing is caught here, so write failures propagate to the caller.
        /// </summary>
        public void WriteAllBytes(string path, byte[] data)
        {
            EnsureFolder(path);
            File.WriteAllBytes(path, data);
        }

        public void WriteAllLines(string path, string[] lines)
        {
            EnsureFolder(path);
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// Returns an empty string when the file is missing or unreadable, unless response is
        /// Exception, in which case HandleErrorResponse throws and nothing is returned.
        /// </summary>
        public string ReadAllText(string path, ErrorResponse response)
        {
            if (File.Exists(path))
            {
                try
                {
                    return File.ReadAllText(path);
                }
                catch (Exception e)
                {
                    HandleErrorResponse(response, e);
                }
            }
            else
            {
                HandleErrorResponse(response, new FileNotFoundException(path));
            }

            return "";
        }
        
        /// <summary>
        /// Same pattern as ReadAllText, with an empty array as the fallback result.
        /// </summary>
        public string[] ReadAllLines(string path, ErrorResponse response)
        {
            if (File.Exists(path))
            {
                try
                {
                    return File.ReadAllLines(path);
                }
                catch (Exception e)
                {
                    HandleErrorResponse(response, e);
                }
            }
            else
            {
                HandleErrorResponse(response, new FileNotFoundException(path));
            }

            return new string[0];
        }
        
        public byte[] ReadAllBytes(string path, ErrorResponse response)
        {
            if (File.Exists(path))
            {
                try
                {
                    return File.ReadAllBytes(path);
                }
                catch (Exception e)
                {
                    HandleErrorResponse(response, e);
                }
            }
            else
            {
                HandleErrorResponse(response, new FileNotFoundException(path));
            }

            return new byte[0];
        }

        /// <summary>
        /// Treats path as a file and creates its parent directory along with any missing ancestors,
        /// so that the following write can open the file.
        /// </summary>
        public void EnsureFolder(string path)
        {
            var directory = Path.GetDirectoryName(path);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Makes sure both the folder and the file exist, leaving an existing file untouched; the
        /// interval writers rely on this because FileMode.Truncate fails on a missing file.
        /// </summary>
        public void EnsureFile(string path)
        {
            EnsureFolder(path);

            if (!File.Exists(path))
            {
                File.Create(path).Dispose();
            }
        }

        /// <summary>
        /// Only Exception leaves this method abnormally; LogErrorAndIgnore writes to the Unity
        /// console, while Ignore and ShowPopup just return.
        /// </summary>
        private void HandleErrorResponse(ErrorResponse response, Exception exception)
        {
            switch (response)
            {
                case ErrorResponse.Ignore:
                    break;
                case ErrorResponse.LogErrorAndIgnore:
                    Debug.LogError("File error: " + exception);
                    break;
                case ErrorResponse.Exception:
                    throw exception;
                case ErrorResponse.ShowPopup:
                    break;
            }
        }

        /// <summary>
        /// Coroutine that writes data in bufferSize chunks, flushing after each, and yields one
        /// frame whenever more than intervalMillisec has passed since the last yield. It must be
        /// run with StartCoroutine or by stepping the enumerator, and the file is complete only
        /// when it ends.
        /// </summary>
        public IEnumerator WriteAllBytesInterval(string path, byte[] data, int intervalMillisec, int bufferSize = 8192)
        {
            DateTime ticks = DateTime.Now;
            EnsureFile(path);
            FileStream writeFileStream = new FileStream(path, System.IO.FileMode.Truncate);
            int curWrittenIndex = 0;
            while (curWrittenIndex < data.Length)
            {
                int nextBufferSize = bufferSize;
                // Shortens the last chunk to the bytes that remain, e.g. 20000 bytes at 8192 per
                // chunk are written as 8192, 8192 and 3616.
                if (curWrittenIndex + nextBufferSize >= data.Length)
                {
                    nextBufferSize = data.Length - curWrittenIndex;
                }
                writeFileStream.Write(data, curWrittenIndex, nextBufferSize);
                writeFileStream.Flush();
                curWrittenIndex += nextBufferSize;
                
                // A DateTime tick is 100 ns, so dividing the tick difference by 10000 gives
                // elapsed milliseconds.
                if ((DateTime.Now.Ticks - ticks.Ticks) / 10000L > intervalMillisec)
                {
                    yield return null;
                    ticks = DateTime.Now;
                }
            }
            
            writeFileStream.Flush();
            writeFileStream.Close();
            writeFileStream.Dispose();
        }
        
        /// <summary>
        /// Coroutine that copies sourcePath to destinationPath in chunks under the same frame
        /// budget as WriteAllBytesInterval; progress is reported only when it yields and once more
        /// at the end.
        /// </summary>
        public IEnumerator CopyAllBytesInterval(string sourcePath, string destinationPath, int intervalMillisec, UpdateAction updateAction = null,
            int bufferSize = 8192)
        {
            DateTime ticks = DateTime.Now;
            EnsureFile(destinationPath);
            FileStream writeFileStream = new FileStream(destinationPath, System.IO.FileMode.Truncate);
            FileStream readFileStream = new FileStream(sourcePath, System.IO.FileMode.Open);
            byte[] buffer = new byte[bufferSize];
            var fileSize = readFileStream.Length;
            int curDataIndex = 0;
            int read;
            // Read returns 0 only at the end of the stream, which ends the loop; a short read
            // writes just the bytes received.
            while ((read = readFileStream.Read(buffer, 0, bufferSize)) > 0)
            {
                writeFileStream.Write(buffer, 0, read);
                writeFileStream.Flush();
                curDataIndex += read;
                readFileStream.Position = curDataIndex;
                writeFileStream.Position = curDataIndex;

                if ((DateTime.Now.Ticks - ticks.Ticks) / 10000L > intervalMillisec)
                {
                    if (updateAction != null)
                    {
                        // Progress is copied bytes over the source length, e.g. 16384 of 65536
                        // bytes reports 0.25.
                        updateAction(1f / fileSize * curDataIndex);
                    }

                    yield return null;
                    ticks = DateTime.Now;
                }
            }

            // Collect the last progress
            if (updateAction != null)
            {
                updateAction(1f / fileSize * curDataIndex);
            }
            // One more frame passes after the final progress report before the streams are flushed
            // and closed.
            yield return null;
            writeFileStream.Flush();
            writeFileStream.Close();
            writeFileStream.Dispose();
            readFileStream.Close();
            readFileStream.Dispose();
        }
    }
}
