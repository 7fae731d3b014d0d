/*
 * Keeps backend answers, queued requests and cached logins on disk so that requests and logins can
 * be served from it without the server. BackendCache owns the folder layout under the cache data
 * path. It erases everything when the version marker file is missing, and on each successful login
 * it points the user folders at the active user ID and reloads its in-memory list of answers. It
 * hands every call on to BackendCacheHelper, which writes each entry as a numbered pair of text
 * and byte files and finds entries again by request path and, unless ignored, by fields.
 * BackendCacheLoginHelper keeps hashed credentials with their login and authorization responses in
 * one JSON file shared by all users.
 */
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Linq;

/// <summary>
/// Holds the folder paths and the in-memory answer list. The user folders stay null until a
/// successful login event arrives, so until then only the general folder is read.
/// </summary>
public class BackendCache
{
    /// <summary>
    /// Name of the subfolder inside each user folder that holds requests queued for later sending.
    /// </summary>
    private const string BACKEND_CACHE_FOLDER_SEND_DELAYED = "WaitingCallbacks";
    private const string BACKEND_CACHE_FOLDER = "BackendCache";
    /// <summary>
    /// Marker file name checked in the cache root. When no file by this name exists, the
    /// constructor erases the whole cache and recreates the marker, so a new name discards every
    /// older cache.
    /// </summary>
    private const string REQUIERD_CACHE_VERSION = "cacheV3";
    /// <summary>
    /// Single file holding the cached logins of every user, placed outside the per-user folders so
    /// it survives switching users.
    /// </summary>
    private readonly string userDataFile;
    private string cacheRootFolder;
    private string cacheNonUserFolder;
    private string cacheUserFolder;
    private string cacheDelayedSendUserFolder;
    /// <summary>
    /// In-memory mirror of the stored answers. Lookups search only this list and never read the
    /// disk.
    /// </summary>
    private List<CallbackData> infoCallbacks;
    private readonly BackendCacheHelper cacheHelper;
    private readonly BackendCacheLoginHelper cacheLoginHelper;

    /// <summary>
    /// Backend offline and online login management.
    /// </summary>
    public BackendCache()
    {
        this.cacheHelper = new BackendCacheHelper();
        this.cacheLoginHelper = new BackendCacheLoginHelper();

        this.cacheRootFolder = System.IO.Path.Combine(ApplicationProxy.instance.CacheDataPath, BACKEND_CACHE_FOLDER);
        // The erase has to come after cacheRootFolder is set, because EraseAll deletes that
        // folder. The empty marker is written afterwards, so the wipe happens only once for each
        // marker name.
        string requiredCacheVersion = System.IO.Path.Combine(this.cacheRootFolder, REQUIERD_CACHE_VERSION);
        if (!FileSystemProxy.instance.Exists(requiredCacheVersion))
        {
            EraseAll();
            FileSystemProxy.instance.WriteAllText(requiredCacheVersion, "");
        }

        this.cacheNonUserFolder = System.IO.Path.Combine(this.cacheRootFolder, "General");
        // Resolves to BackendCache/Logins/data.dat under the cache data path, which is inside the
        // root that EraseAll deletes.
        this.userDataFile = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(ApplicationProxy.instance.CacheDataPath, BACKEND_CACHE_FOLDER), "Logins"), "data.dat");

        this.infoCallbacks = new List<CallbackData>();

        // Removing before adding stops this instance from being subscribed twice.
        UserProxy.instance.EventLogin -= this.OnLoginNewUser;
        UserProxy.instance.EventLogin += this.OnLoginNewUser;

        // cacheUserFolder is still null here, and the helper skips null or empty folders, so only
        // the general folder is loaded.
        this.LoadStoredCallbacks();
    }

    private void OnLoginNewUser(bool success, string message, string payload)
    {
        // On a failed login the folders and the list keep their previous values.
        if (success)
        {
            // Each user gets a folder named after the active user ID, with the queued-request
            // folder nested inside it.
            this.cacheUserFolder = Path.Combine(this.cacheRootFolder, UserProxy.instance.activeUserID);
            this.cacheDelayedSendUserFolder = System.IO.Path.Combine(this.cacheUserFolder, BACKEND_CACHE_FOLDER_SEND_DELAYED);

            this.infoCallbacks.Clear();
            this.LoadStoredCallbacks();
        }
    }

    /// <summary>
    /// Removes delegate.
    /// </summary>
    public void Cleanup()
    {
        UserProxy.instance.EventLogin -= this.OnLoginNewUser;
    }

    /// <summary>
    /// Erases everything. No turning back.
    /// </summary>
    public void EraseAll()
    {
        // Passes the cache root to FileSystemProxy.Delete. The general answers, every user folder
        // and the login file all lie under that root.
        FileSystemProxy.instance.Delete(this.cacheRootFolder);
    }

    /// <summary>
    /// Loads all user/info callbacks from disk.
    /// </summary>
    public void LoadStoredCallbacks()
    {
        this.infoCallbacks.Clear();
        // The helper returns entries from both folders sorted together by file name, and lookups
        // take the first match in this order.
        this.infoCallbacks.AddRange(this.cacheHelper.LoadStoredCallbacks(this.cacheUserFolder, this.cacheNonUserFolder));
    }

    /// <summary>
    /// Removes info cached callback data from disk.
    /// </summary>
    public void RemoveCallbackData(CallbackData request)
    {
        // Deletes only the files. The entry stays in infoCallbacks until the next
        // LoadStoredCallbacks.
        this.cacheHelper.RemoveCallbackData(request);
    }

    #region Cache Server Answers

    /// <summary>
    /// Stores a server answer on disk and keeps it in memory.
    /// </summary>
    public void StoreInfoServerAnswer(RemoteBackendRequest request, BackendResponse response)
    {
        // The helper first deletes an earlier matching answer from both the list and the disk, so
        // a repeated request replaces its old answer instead of adding a second one.
        infoCallbacks.Add(this.cacheHelper.StoreInfoCallback(request, response, this.cacheUserFolder, this.cacheNonUserFolder, this.infoCallbacks));
    }

    /// <summary>
    /// Traverses and sets content for cached callback data if an entry was found.
    /// </summary>
    public bool TryGetInfoCallback(RemoteBackendRequest request, out BackendResponse response)
    {
        return this.cacheHelper.TryGetInfoCallback(request, this.infoCallbacks, out response);
    }

    /// <summary>
    /// Stores a request for later sending.
    /// </summary>
    public void StoreRequestForLaterSend(RemoteBackendRequest request)
    {
        // Queued requests always go to the active user's queue folder, whatever the session state
        // is.
        this.cacheHelper.StoreDelayedSendCallback(request, this.cacheDelayedSendUserFolder);
    }

    /// <summary>
    /// Returns list of delayed sendstring requests and filepaths..
    /// </summary>
    public List<BackendRequestStorageWrapper> GetAllDelayedRequestsForCurrentUser()
    {
        return this.cacheHelper.GetAllDelayedRequestsForCurrentUser(this.cacheDelayedSendUserFolder);
    }

    #endregion

    #region Store User Data

    /// <summary>
    /// Stores user credentials and its response data to disk.
    /// </summary>
    public void StoreUserData(string username, string password, JObject loginResponseData, JObject authorizationData)
    {
        // Passes the shared login file so that all users are kept in the same file.
        this.cacheLoginHelper.StoreUserData(username, password, loginResponseData, authorizationData, userDataFile);
    }

    /// <summary>
    /// Returns login response data for a returning user.
    /// </summary>
    public bool GetUserData(string username, out JObject loginResponseData, out JObject authorizationData, out bool userExists)
    {
        return this.cacheLoginHelper.GetUserData(username, out loginResponseData, out authorizationData, out userExists, userDataFile);
    }

    /// <summary>
    /// Returns false if provided password has valid user, but wrong password.
    /// </summary>
    public bool GetUserData(string username, string password, out JObject loginResponseData, out JObject authorizationData, out bool userExists)
    {
        // Unlike the overload without a password, this one also checks the password hash before
        // returning the responses.
        return this.cacheLoginHelper.GetUserData(username, password, out loginResponseData, out authorizationData, out userExists, userDataFile);
    }

    #endregion
}

/// <summary>
/// Backend offline and online disk caching calback to get and save backend callbacks to disk.
/// Used for offline documents mainly.
/// </summary>
public class BackendCacheHelper
{
    /// <summary>
    /// Postfixes of the file names. An entry is stored as "&lt;number&gt; tdat.txt", or
    /// "&lt;number&gt; xtdat.txt" for queued requests, next to "&lt;number&gt; bdat.txt" holding
    /// its bytes.
    /// </summary>
    private const string TEXT = "tdat";
    private const string EXTENDED_TEXT = "xtdat";
    private const string BYTES = "bdat";

    #region Cache Server Answers

    /// <summary>
    /// Traverses and if an entry was found sets content for cached callback data.
    /// </summary>
    public bool TryGetInfoCallback(RemoteBackendRequest request, List<CallbackData> storedCallbacks, out BackendResponse response)
    {
        // The matched entry itself is discarded, and only the rebuilt response is returned.
        return TryGetInfoCallback(request, storedCallbacks, out _, out response);
    }

    /// <summary>
    /// Traverses and if an entry was found sets content for cached callback data.
    /// </summary>
    private static bool TryGetInfoCallback(RemoteBackendRequest request, List<CallbackData> storedCallbacks, out CallbackData call, out BackendResponse response)
    {
        response = null;
        // When the request ignores fields, the path alone decides the match. Otherwise the fields
        // JSON must also match, with all whitespace stripped from both sides so that formatting
        // differences do not count. In both cases the first match in list order wins.
        if (request.backendRequest.IgnoreFieldsForCache)
        {
            call = storedCallbacks.FirstOrDefault(x => x.RequestPath == request.fullPath);
        }
        else
        {
            var reqFields = Regex.Replace((JObject.FromObject(request.backendRequest.fields)).ToString(), @"\s+", string.Empty);
            call = storedCallbacks.FirstOrDefault(x => x.RequestPath == request.fullPath && reqFields == Regex.Replace(x.RequestFields, @"\s+", string.Empty));
        }

        if (call == null)
        {
            return false;
        }

        // The response is rebuilt from the stored text and bytes and tied to the current request
        // object.
        response = new BackendResponse(call.AnswerText, call.AnswerBytes, null, request.backendRequest);
        return true;
    }

    /// <summary>
    /// True only when the request ignores fields for the cache and its path without parameters
    /// equals the stored base path. It is used to drop older queued copies of the same request.
    /// </summary>
    private static bool CompareRequestToCallback(RemoteBackendRequest request, CallbackData storedCallback)
    {
        return request.backendRequest.IgnoreFieldsForCache && storedCallback.RequestBasePath == request.backendRequest.PathNoParameters;
    }

    public CallbackData StoreInfoCallback(RemoteBackendRequest request, BackendResponse response, 
        string cacheUserFolder, string cacheNonUserFolder, List<CallbackData> storedCallbacks)
    {
        string folder = cacheUserFolder;
        // Without a web session the answer goes to the general folder instead of the user folder.
        if (!WebServicesProxy.instance.Webservices.HasSession())
        {
            folder = cacheNonUserFolder;
        }

        int? overrideNumber = null;
        // If a matching answer already existed, its files and list entry are removed and its
        // number is returned, so that the new answer can reuse the same slot.
        TryRemoveCallbackFromCache(request, storedCallbacks, out overrideNumber);
        // A number taken from another folder is kept only if it is free in this folder.
        if (overrideNumber != null && FileSystemProxy.instance.Exists(Path.Combine(folder, ((int)overrideNumber).ToString("000000")) + " bdat.txt"))
        {
            overrideNumber = null;
        }

        // A null byteData becomes an empty array, so a bytes file is written for every entry.
        CallbackData callbackData = new CallbackData(
            request.backendRequest.RESTmethod,
            request.fullPath,
            JObject.FromObject(request.backendRequest.fields).ToString(),
            response.data,
            response.byteData ?? new byte[0],
            request.backendRequest.GetType().ToString(),
            GetAceFields(request),
            request.backendRequest.PathNoParameters);

        // Writes to disk
        StoreCallback(callbackData, folder, overrideNumber);

        return callbackData;
    }

    public void StoreDelayedSendCallback(RemoteBackendRequest request, string folder)
    {
        // Requests without an upload file are stored with empty strings rather than null.
        string filePath = "";
        string mediaType = "";

        if (request.backendRequest.fileToUpload != null)
        {
            filePath = request.backendRequest.fileToUpload.FullFilePath;
            mediaType = request.backendRequest.fileToUpload.MediaType;
        }

        // Before queueing, older queued entries that match by CompareRequestToCallback are deleted
        // from disk, so only the newest of them stays queued.
        var storedCallbacks = GetAllDelayedRequestsForCurrentUser(folder).ConvertAll(a => a.CallbackData);
        for (int i = 0; i < storedCallbacks.Count; i++)
        {
            if (CompareRequestToCallback(request, storedCallbacks[i]))
            {
                RemoveCallbackData(storedCallbacks[i]);
            }
        }

        string optionalBodyString = null;
        if ((request.backendRequest) is BackendRequestACE)
        {
            // Only ACE requests carry an optional body, and for any other request it stays null.
            optionalBodyString = (request.backendRequest as BackendRequestACE).OptionalBodyStringJson;
        }

        CallbackDataExtended callbackData = new CallbackDataExtended(
            request.backendRequest.RESTmethod,
            request.fullPath,
            JObject.FromObject(request.backendRequest.fields).ToString(),
            request.backendRequest.dataType,
            request.backendRequest.UseByteArrayContent,
            filePath,
            mediaType,
            request.backendRequest.GetType().ToString(),
            GetAceFields(request),
            request.backendRequest.PathNoParameters,
            request.useURLParams,
            optionalBodyString);

        // Writes to disk
        StoreCallback(callbackData, folder, null, EXTENDED_TEXT);
    }

    public List<BackendRequestStorageWrapper> GetAllDelayedRequestsForCurrentUser(string folder)
    {
        var storedWrappers = new List<BackendRequestStorageWrapper>();
        var storedCallbacks = this.LoadStoredCallbacks(folder);
        foreach (var storedCallback in storedCallbacks)
        {
            // The as cast gives null for entries stored with the plain tdat postfix, and that null
            // is what the wrapper receives.
            var request = storedCallback as CallbackDataExtended;
            // Each wrapper is built with DontCache and a one-slot failure array.
            BackendRequestStorageWrapper wrapper = new BackendRequestStorageWrapper(BackendRequest.CacheType.DontCache, new BackendRequest.FailureResponse[1], request);
            storedWrappers.Add(wrapper);
        }
        return storedWrappers;
    }

    /// <summary>
    /// Loads all cached callback data stored in the given folders.
    /// </summary>
    public List<CallbackData> LoadStoredCallbacks(params string[] folders)
    {
        var callbackData = new List<CallbackData>();
        // Only .txt files are listed. Text and byte files are then told apart by whether the name
        // without its extension contains tdat or bdat. Names with xtdat also contain tdat, so
        // queued requests are read in the same pass.
        List<System.IO.FileInfo> allFiles = this.GetAllFilesInFolders(folders);

        var textFiles = allFiles.Where(x => System.IO.Path.GetFileNameWithoutExtension(x.Name).Contains(TEXT)).ToList();
        var byteFiles = allFiles.Where(x => System.IO.Path.GetFileNameWithoutExtension(x.Name).Contains(BYTES)).ToList();
        // The six-digit zero padding makes name order match number order, so 000002 comes before
        // 000010.
        textFiles.Sort((x, y) => { return string.Compare(x.Name, y.Name); });
        foreach (var textFile in textFiles)
        {
            string textPostfix = textFile.Name.Contains(BackendCacheHelper.EXTENDED_TEXT) ? BackendCacheHelper.EXTENDED_TEXT : BackendCacheHelper.TEXT;
            // For example, "000007 xtdat.txt" gives the postfix xtdat and the byte file name
            // "000007 bdat".
            var reqByteFileName = System.IO.Path.GetFileNameWithoutExtension(textFile.FullName).Replace(textPostfix, BackendCacheHelper.BYTES);

            // Get correspondig binary
            var byteFile = byteFiles.FirstOrDefault(x => x.DirectoryName == textFile.DirectoryName && System.IO.Path.GetFileNameWithoutExtension(x.FullName) == reqByteFileName);

            string textData = FileSystemProxy.instance.ReadAllText(textFile.FullName, FileSystemProxy.ErrorResponse.LogErrorAndIgnore);
            byte[] byteData = FileSystemProxy.instance.ReadAllBytes(byteFile.FullName, FileSystemProxy.ErrorResponse.LogErrorAndIgnore);

            CallbackData cbData;
            if (textPostfix == BackendCacheHelper.EXTENDED_TEXT)
            {
                cbData = new CallbackDataExtended(JObject.Parse(textData), byteData);
            }
            else
            {
                cbData = new CallbackData(JObject.Parse(textData), byteData);
            }
            // BasePath is the folder plus the number and a trailing space, such as
            // "<folder>/000007 ". The removal methods append postfixes to it.
            cbData.BasePath = System.IO.Path.Combine(textFile.DirectoryName, textFile.Name.Substring(0, textFile.Name.IndexOf(" ")) + " ");
            callbackData.Add(cbData);
        }

        return callbackData;
    }

    /// <summary>
    /// Removes Cached callback data from disk.
    /// </summary>
    public void RemoveCallbackData(CallbackData data)
    {
        // The runtime type decides which text postfix is deleted along with the byte file.
        string textPostfix = (data is CallbackDataExtended) ? EXTENDED_TEXT : TEXT;
        FileSystemProxy.instance.Delete(data.BasePath + textPostfix + ".txt");
        FileSystemProxy.instance.Delete(data.BasePath + "bdat.txt");
    }

    private void StoreCallback(CallbackData data, string folder, int? overrideNumber = null, string overrideTextPostfix = null)
    {
        // Without an override, the number is one above the highest number in the folder. It is
        // padded to six digits, so 42 becomes "000042".
        int newID = overrideNumber != null ? (int)overrideNumber : GenerateStorageNumber(folder);
        string path = Path.Combine(folder, newID.ToString("000000"));
        data.BasePath = path + " ";
        string textPostfix = string.IsNullOrEmpty(overrideTextPostfix) ? BackendCacheHelper.TEXT : overrideTextPostfix;
        FileSystemProxy.instance.WriteAllText(path + " " + textPostfix + ".txt", data.GetSerialised().ToString());
        FileSystemProxy.instance.WriteAllBytes(path + " bdat.txt", data.GetSerialisedBytes());
    }

    private bool TryRemoveCallbackFromCache(RemoteBackendRequest request, List<CallbackData> storedCallbacks, out int? callbackID)
    {
        callbackID = null;
        CallbackData call;
        BackendResponse response;
        if (TryGetInfoCallback(request, storedCallbacks, out call, out response))
        {
            // All text postfixes are deleted, because the matched entry may be of either kind.
            FileSystemProxy.instance.Delete(call.BasePath + "tdat.txt");
            FileSystemProxy.instance.Delete(call.BasePath + "xtdat.txt");
            FileSystemProxy.instance.Delete(call.BasePath + "bdat.txt");
            storedCallbacks.Remove(call);
            // GetFileNameWithoutExtension of "<folder>/000042 " gives "000042 ". Int32.Parse
            // accepts the trailing space, so this yields 42.
            callbackID = Int32.Parse(System.IO.Path.GetFileNameWithoutExtension(call.BasePath));
            return true;
        }
        return false;
    }

    private List<System.IO.FileInfo> GetAllFilesInFolders(string[] folders, string searchPattern = "*.txt")
    {
        var fileList = new List<System.IO.FileInfo>();
        foreach (string folder in folders)
        {
            // Null or empty folders are skipped, which covers the user folders before login.
            if (string.IsNullOrEmpty(folder)) continue;
            DirectoryInfo directory = new DirectoryInfo(folder);
            // EnsureFolder is called with a "tempName" path inside the folder before the folder's
            // files are listed.
            FileSystemProxy.instance.EnsureFolder(System.IO.Path.Combine(directory.FullName, "tempName"));
            fileList.AddRange(directory.GetFiles(searchPattern));
        }
        return fileList;
    }

    private int GenerateStorageNumber(string folder)
    {
        var dirInfo = new DirectoryInfo(folder);
        FileSystemProxy.instance.EnsureFolder(System.IO.Path.Combine(dirInfo.FullName, "tempName"));
        // All files are scanned regardless of extension. Only the part of each name before the
        // first space is parsed, and names without a numeric prefix are ignored.
        var file = dirInfo.GetFiles();
        int highestNumber = 0;
        foreach (System.IO.FileInfo file2 in file)
        {
            int fileNumbersOnFirstHalf;
            if (Int32.TryParse(System.IO.Path.GetFileNameWithoutExtension(file2.FullName).Split(' ')[0], out fileNumbersOnFirstHalf))
            {
                if (highestNumber < fileNumbersOnFirstHalf)
                {
                    highestNumber = fileNumbersOnFirstHalf;
                }
            }
        }
        // An empty folder yields 1, and files 000003 and 000009 yield 10. Numbers below the
        // highest are not filled in again.
        highestNumber++;
        return highestNumber;
    }

    private T[] SubArray<T>(T[] data, int index, int length)
    {
        // Copies length elements starting at index into a new array.
        T[] result = new T[length];
        Array.Copy(data, index, result, 0, length);
        return result;
    }

    private string GetAceFields(RemoteBackendRequest request)
    {
        BackendRequestACE aceRequest = request.backendRequest as BackendRequestACE;
        if (aceRequest != null)
        {
            return JObject.FromObject(aceRequest.AceParameters).ToString();
        }
        // Requests that are not ACE requests store an empty string for their ACE fields.
        return "";
    }

    /// <summary>
    /// One cached login: the hash of the lower-cased username, the password hash, and the raw JSON
    /// text of the login and authorization responses.
    /// </summary>
    public class UserData
    {
        public readonly string UserHash;
        public readonly string PassHash;
        public readonly string LoginResponse;
        public readonly string AuthResponse;

        public UserData(string userHash, string passHash, string loginResponse, string authResponse)
        {
            this.UserHash = userHash;
            this.PassHash = passHash;
            this.LoginResponse = loginResponse;
            this.AuthResponse = authResponse;
        }
    }

    #endregion

}

/// <summary>
/// Responsible for storing and loading login data of users.
/// </summary>
public class BackendCacheLoginHelper
{
    #region Store User Data

    public void StoreUserData(string username, string password, JObject loginResponseData, JObject authorizationData, string userDataFile)
    {
        // The whole file is loaded, changed and saved again. Any earlier entry for this username
        // is dropped first, so after a store each username has at most one entry.
        var userData = this.LoadFromDisk(userDataFile);
        this.RemoveOldLogin(username, userData);

        // The username is lower-cased before hashing, so usernames match case-insensitively.
        userData.Add(new BackendCacheHelper.UserData(Encryption.Hash(username.ToLower()), Encryption.Hash(password), loginResponseData.ToString(Newtonsoft.Json.Formatting.None), authorizationData.ToString(Newtonsoft.Json.Formatting.None)));
        this.SaveToDisk(userDataFile, userData);
    }

    public bool GetUserData(string username, out JObject loginResponseData, out JObject authorizationData, out bool userExists, string userDataFile)
    {
        userExists = false;
        loginResponseData = null;
        authorizationData = null;

        var userData = this.LoadFromDisk(userDataFile);
        for (int i = 0; i < userData.Count; i++)
        {
            // The first entry whose hash matches the username is returned, and the password is not
            // checked.
            if (Encryption.CompareToHash(username.ToLower(), userData[i].UserHash))
            {
                userExists = true;

                loginResponseData = JObject.Parse(userData[i].LoginResponse);
                authorizationData = JObject.Parse(userData[i].AuthResponse);
                return true;
            }
        }

        return false;
    }

    public bool GetUserData(string username, string password, out JObject loginResponseData, out JObject authorizationData, out bool userExists, string userDataFile)
    {
        userExists = false;
        loginResponseData = null;
        authorizationData = null;

        var userData = this.LoadFromDisk(userDataFile);
        for (int i = 0; i < userData.Count; i++)
        {
            if (Encryption.CompareToHash(username.ToLower(), userData[i].UserHash))
            {
                userExists = true;
                if (Encryption.CompareToHash(password, userData[i].PassHash))
                {
                    loginResponseData = JObject.Parse(userData[i].LoginResponse);
                    authorizationData = JObject.Parse(userData[i].AuthResponse);
                    return true;
                }
                else
                {
                    // A username match with a wrong password returns false with userExists true.
                    // Only the first matching entry is checked.
                    return false;
                }
            }
        }

        return false;
    }

    private void RemoveOldLogin(string username, List<BackendCacheHelper.UserData> userData)
    {
        // Walking backwards keeps RemoveAt from shifting unvisited entries and skipping them.
        for (int i = userData.Count - 1; i >= 0; --i)
        {
            if (Encryption.CompareToHash(username.ToLower(), userData[i].UserHash))
            {
                userData.RemoveAt(i);
            }
        }

        MemoryUtilities.ForceGarbageCollection();
    }

    /// <summary>
    /// Saves hashed user data to disk.
    /// </summary>
    /// <param name="fileName">save file</param>
    /// <param name="data">data to save</param>
    public void SaveToDisk(string fileName, List<BackendCacheHelper.UserData> data)
    {
        StringBuilder sb = new StringBuilder("");
        try
        {
            // Builds the JSON by hand with the keys c for the list and i, p, l and a for each
            // entry. The hashes are written as they are. Both responses are first UTF-8 encoded
            // and turned into Base64, so their quotes and line breaks cannot break the hand-built
            // text.
            sb.Append("{\n\"c\":[\n");
            bool first = true;

            foreach (BackendCacheHelper.UserData i in data)
            {
                if (!first)
                {
                    sb.Append(",\n");
                }
                first = false;

                sb.Append("{\"i\":\"");
                sb.Append(i.UserHash);

                sb.Append("\",\"p\":\"");
                sb.Append(i.PassHash);

                sb.Append("\",\"l\":\"");
                string stringTmp = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(i.LoginResponse));
                sb.Append(stringTmp);

                sb.Append("\",\"a\":\"");
                stringTmp = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(i.AuthResponse));
                sb.Append(stringTmp);
                sb.Append("\"}");
            }
            sb.Append("\n]\n}");

            FileSystemProxy.instance.WriteAllText(fileName, sb.ToString());
        }
        catch (Exception e)
        {
            // A failure is only logged, and the file on disk is left as it was before the write.
            Debug.LogError("Error writing user file: " + fileName + "\n" + sb + "\n" + e);
        }
    }

    /// <summary>
    /// Helper function to load user data from file.
    /// </summary>
    public List<BackendCacheHelper.UserData> LoadFromDisk(string fileName)
    {
        List<BackendCacheHelper.UserData> data = new List<BackendCacheHelper.UserData>();

        try
        {
            // A missing or empty file gives an empty list, which StoreUserData then fills and
            // saves.
            string json = FileSystemProxy.instance.ReadAllText(fileName, FileSystemProxy.ErrorResponse.Ignore);
            if (!string.IsNullOrEmpty(json))
            {
                var all = JObject.Parse(json).SelectTokens("$.c[*]").ToList();
                for (int i = 0; i < all.Count; ++i)
                {
                    JToken entry = all[i];
                    var idHash = entry.SelectToken("$.i").ToString();
                    var passHash = entry.SelectToken("$.p").ToString();
                    string loginData = entry.SelectToken("$.l").ToString();
                    byte[] loginReponseByteData = Convert.FromBase64String(loginData);
                    loginData = System.Text.Encoding.UTF8.GetString(loginReponseByteData);

                    string authData = entry.SelectToken("$.a").ToString();
                    loginReponseByteData = Convert.FromBase64String(authData);
                    authData = System.Text.Encoding.UTF8.GetString(loginReponseByteData);

                    data.Add(new BackendCacheHelper.UserData(idHash, passHash, loginData, authData));
                }
            }
        }
        catch (Exception e)
        {
            // On a parse or decode error, the entries read before it are still returned.
            Debug.LogError("Error loading progress file: " + fileName + "\n" + e);
        }

        return data;
    }

    #endregion
}
