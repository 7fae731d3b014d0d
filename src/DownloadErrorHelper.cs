/*
 * Shows an error area and sets its title and body texts to the localisation keys for a download
 * error type, then forces a canvas layout pass so the new text is measured at once. It uses the
 * same key pairs as DownloadManagerError.Setup but changes no buttons, and it also handles
 * FileNotFound.
 */
using UnityEngine;
using UnityEngine.UI;

public static class DownloadErrorHelper
{
  public static void ResolveDownloadErrorTypeOnCanvas (DownloadManagerError.DownloadErrorType errorType, GameObject errorArea, LocalisedText errorTitle, LocalisedText errorMessage)
  {
    errorArea.SetActive(true);
    if (errorType == DownloadManagerError.DownloadErrorType.NoInternet)
    {
      errorTitle.SetKey("[ERROR]failedStartDownload_Header");
      errorMessage.SetKey("[ERROR]failedStartDownload_Body");
    }
    else if (errorType == DownloadManagerError.DownloadErrorType.NoServerConnection)
    {
      errorTitle.SetKey("[ERROR]downloadIntterupted_Header");
      errorMessage.SetKey("[ERROR]downloadIntterupted_Body");
    }
    else if (errorType == DownloadManagerError.DownloadErrorType.DiskFullStart)
    {
      errorTitle.SetKey("[ERROR]selectDiskFull_Header");
      errorMessage.SetKey("[ERROR]selectDiskFull_Body");
    } 
    else if (errorType == DownloadManagerError.DownloadErrorType.DiskFullDuring)
    {
      errorTitle.SetKey("[ERROR]downloadDiskFull_Header");
      errorMessage.SetKey("[ERROR]downloadDiskFull_Body");
    }
    else if (errorType == DownloadManagerError.DownloadErrorType.FileNotFound)
    {
      errorTitle.SetKey("[ERROR]fileNotFoundOnServer_Header");
      errorMessage.SetKey("[ERROR]fileNotFoundOnServer_Body");
    }
    // Rebuilds layouts now, so sizes read later in the same frame reflect the new text.
    Canvas.ForceUpdateCanvases();
  }
}
