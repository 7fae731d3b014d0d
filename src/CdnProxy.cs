/*
 * Builds CDN requests for dependency and configuration files and passes them to the shared
 * BackendProxy singleton. BackendProxy performs the transfer and reports back through the supplied
 * handler. Each request gets a link from CdnLinkGenerator and a failTestIdentifier label. The
 * HEAD, whole-body and streamed variants differ only in the request method, failure response and
 * error code passed to BackendRequestCDN. GetManagedDependencyStreaming wraps the streamed variant
 * with a handler that is called once per chunk: it writes chunks to a uniquely named temp file
 * under the cache path, reports progress, and at 100 percent closes the file and reports its path
 * or an error.
 */
using System;
using System.IO;
using CdnAuthentication;
using TORLAVAN.Model;
using static TORLAVAN.Model.BackendProxy;
using TORLAVAN.Model.Data;
using UnityEngine;

public class CdnProxy : BaseWebFrontEndServiceProxy
{
    public const string TEMP_FOLDER = "tmp";

    /// <summary>
    /// Obtains the single CdnProxy lazily through the base class's GetOrCreateProxy, so callers
    /// never construct one themselves.
    /// </summary>
    public static CdnProxy instance { get { return GetOrCreateProxy<CdnProxy>(); } }

    /// <summary>
    /// Asks for headers only, so the caller can inspect the dependency without downloading its
    /// body; the link is generated for HEAD and failures default to Ignore rather than Block.
    /// </summary>
    public void GetHeadersForDependency(string dependencyPath, BackendProxyHeadersHandler responseCallback, object context, BackendRequest.FailureResponse response = BackendRequest.FailureResponse.Ignore)
    {
        BackendRequestCDN request = new BackendRequestCDN(BackendRequest.Method.Head,
                                                             CdnLinkGenerator.GenerateDownloadLink(dependencyPath, BackendRequest.Method.Head),
                                                             dependencyPath,
                                                             response);
        request.failTestIdentifier = "GetCdnDependency";

        BackendProxy.instance.HeadRequest(request, responseCallback, context);
    }

    /// <summary>
    /// Delivers the whole body in one response; the link is generated for GET while the request
    /// method is BytesAllResponseContent, and failures carry ErrorCode.AssetBundle.
    /// </summary>
    public void GetDependency(string dependencyPath, BackendProxyHandler responseCallback, object context, BackendRequest.FailureResponse response = BackendRequest.FailureResponse.Block)
    {
        BackendRequestCDN request = new BackendRequestCDN(BackendRequest.Method.BytesAllResponseContent,
                                                             CdnLinkGenerator.GenerateDownloadLink(dependencyPath, BackendRequest.Method.Get),
                                                             dependencyPath,
                                                             response,
                                                             ErrorCode.AssetBundle);
        request.failTestIdentifier = "GetCdnDependency";

        BackendProxy.instance.ByteRequest(request, responseCallback, context);
    }

    /// <summary>
    /// Reports through three callbacks: onPercentageUpdate, which may be null, onError with a
    /// DownloadErrorType, and onSuccess with the written file path. onError and onSuccess are
    /// invoked without null checks, so callers must supply both.
    /// </summary>
    public void GetManagedDependencyStreaming(
         string dependencyPath,
         Action<int> onPercentageUpdate,
         Action<DownloadManagerError.DownloadErrorType> onError,
         Action<string> onSuccess,
         object context,
         BackendRequest.FailureResponse response = BackendRequest.FailureResponse.Block,
         ErrorCode errorCode = ErrorCode.None
     )
    {
        // CreateDirectory does nothing when the folder already exists, so every download reuses
        // the same tmp folder.
        string tempFolder = Path.Combine(ApplicationProxy.instance.CacheDataPath, CdnProxy.TEMP_FOLDER);
        Directory.CreateDirectory(tempFolder);

        // A new GUID per call gives each download its own file, so two downloads of the same
        // dependency path never share an output file.
        string tempNameFile = Guid.NewGuid().ToString() + ".dat";
        string filePath = Path.Combine(tempFolder, tempNameFile);

        // Declared outside the handler so the lambda captures them and keeps one writer across the
        // many chunk callbacks of a single download.
        FileStream fileStream = null;
        BinaryWriter binaryStream = null;

        BackendProxyHandler backEndCallBack = new BackendProxyHandler(
            ((FrontEndAction frontEndAction, BackendResponse serverResponse) =>
            {
                // Offline plus Cancel is reported as NoInternet before any response check; a
                // Cancel while online falls through to the checks below.
                if (!BackendProxy.instance.IsOnline && frontEndAction == BackendProxy.FrontEndAction.Cancel)
                {
                    Debug.LogError("No internet connection! Backend proxy seems to be offline.");
                    onError(DownloadManagerError.DownloadErrorType.NoInternet);

                    return;
                }

                if (serverResponse == null)
                {
                    Debug.LogError("Download dependency failed! " + dependencyPath);
                    onError(DownloadManagerError.DownloadErrorType.NoServerConnection);

                    return;
                }

                if (!string.IsNullOrEmpty(serverResponse.error))
                {
                    Debug.LogError("Download error in: " + serverResponse.request.path + " error: " + serverResponse.error + " raw status code: " + serverResponse.RawStatusCode);
                    // Only status 404 maps to FileNotFound; any other error, for example a 500, is
                    // reported as NoServerConnection.
                    if ((int)serverResponse.RawStatusCode == 404)
                    {
                        onError(DownloadManagerError.DownloadErrorType.FileNotFound);
                    }
                    else
                    {
                        onError(DownloadManagerError.DownloadErrorType.NoServerConnection);
                    }

                    return;
                }

                // this code section should only run once
                if (serverResponse.IsNewStreamResponse)
                {
                    // Any writer from an earlier stream is closed before the file is recreated,
                    // and File.Create truncates whatever is already at filePath.
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }

                    if (binaryStream != null)
                    {
                        binaryStream.Close();
                    }

                    fileStream = File.Create(filePath);
                    binaryStream = new BinaryWriter(fileStream);
                }


                // Chunks that arrive before a new-stream response have no writer, so they are
                // logged and dropped.
                if (binaryStream == null)
                {
                    Debug.LogError("Binary stream is null!");
                    return;
                }

                if (serverResponse.byteData != null)
                {
                    // An empty chunk returns before the progress callback, so no percentage is
                    // reported for it.
                    if (serverResponse.byteData.Length == 0)
                    {
                        return;
                    }
                    try
                    {
                        binaryStream.Write(serverResponse.byteData);
                    }
                    catch
                    {
                        // Any exception from the write, not only a full disk, is reported as
                        // DiskFullStart; the writer and stream are then released and handling of
                        // this chunk ends.
                        onError(DownloadManagerError.DownloadErrorType.DiskFullStart);
                        binaryStream.Close();

                        fileStream.Dispose();
                        return;
                    }


                }

                if (onPercentageUpdate != null)
                {
                    onPercentageUpdate(serverResponse.PercentageComplete);
                }

                // Completion is recognised only when PercentageComplete is exactly 100; a chunk at
                // 99, for instance, keeps the file open for the next callback.
                if (serverResponse.PercentageComplete != 100)
                {
                    return;
                }
                // The file is flushed and closed before either callback runs, so it is complete on
                // disk when onSuccess receives its path.
                binaryStream.Flush();
                binaryStream.Close();
                fileStream.Close();

                binaryStream.Dispose();
                fileStream.Dispose();

                // A stream can reach 100 percent with a non-success status; in that case the
                // written file is deleted and the failure is reported as NoServerConnection.
                if (serverResponse.IsSuccessStatusCode)
                {
                    onSuccess(filePath);
                }
                else
                {
                    File.Delete(filePath);

                    Debug.LogWarning("<color=red>Download dependency failed! " + serverResponse.request.path + "  :  " + serverResponse.error + "</color>");
                    onError(DownloadManagerError.DownloadErrorType.NoServerConnection);
                }
            }
        ));

        GetDependencyStreaming(dependencyPath, backEndCallBack, context, response, errorCode);
    }

    /// <summary>
    /// Static, so it can be called without the instance; it streams body chunks to responseCallback
    /// and tags failures with the caller's errorCode.
    /// </summary>
    public static void GetDependencyStreaming(string dependencyPath, BackendProxyHandler responseCallback, object context, BackendRequest.FailureResponse response, ErrorCode errorCode)
    {
        BackendRequestCDN request = new BackendRequestCDN(BackendRequest.Method.BytesStreamResponseContent,
                                                             CdnLinkGenerator.GenerateDownloadLink(dependencyPath, BackendRequest.Method.Get),
                                                             dependencyPath,
                                                             response,
                                                             errorCode);
        request.failTestIdentifier = "GetCdnDependencyStreaming";

        BackendProxy.instance.ByteRequest(request, responseCallback, context);
    }

    /// <summary>
    /// Apart from the failTestIdentifier, the only difference from GetDependency is the extra true
    /// argument to GenerateDownloadLink.
    /// </summary>
    public void GetMicroServicesConfig(string dependencyPath, BackendProxyHandler responseCallback, object context, BackendRequest.FailureResponse response = BackendRequest.FailureResponse.Block)
    {
        BackendRequestCDN request = new BackendRequestCDN(BackendRequest.Method.BytesAllResponseContent,
                                                             CdnLinkGenerator.GenerateDownloadLink(dependencyPath, BackendRequest.Method.Get, true),
                                                             dependencyPath,
                                                             response,
                                                             ErrorCode.AssetBundle);
        request.failTestIdentifier = "GetCdnMicroServicesConfig";

        BackendProxy.instance.ByteRequest(request, responseCallback, context);
    }

    /// <summary>
    /// Identical to GetMicroServicesConfig except for the failTestIdentifier, which keeps failures
    /// of the two requests distinguishable.
    /// </summary>
    public void GetFunctionalityShowHideConfig(string dependencyPath, BackendProxyHandler responseCallback, object context, BackendRequest.FailureResponse response = BackendRequest.FailureResponse.Block)
    {
        BackendRequestCDN request = new BackendRequestCDN(BackendRequest.Method.BytesAllResponseContent,
                                                             CdnLinkGenerator.GenerateDownloadLink(dependencyPath, BackendRequest.Method.Get, true),
                                                             dependencyPath,
                                                             response,
                                                             ErrorCode.AssetBundle);
        request.failTestIdentifier = "GetCdnFunctionalityShowHideConfig";

        BackendProxy.instance.ByteRequest(request, responseCallback, context);
    }
}
