/*
 * Tracks which asset bundles are stored locally and downloads the bundles of content groups one
 * group at a time. Load checks the saved bundle version (wiping the store on a mismatch) and reads
 * the history file into _downloadedAssets. RoutineLoad then gets bundleInfo.txt (from the server
 * when online, from the local copy otherwise), parses names, hashes and sizes, and downloads the
 * platform manifest. FinishLoad waits for AssetBundleService and files every listed bundle not in
 * the history as missing before dispatching loaded. Download adds groups to downloadQueue, and the
 * loop that StartPreloading starts runs the head, checks disk space, fetches each missing bundle
 * and raises the events, rewriting the history file after each change.
 */
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Services;
using TORLAVAN.RCF;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine;

namespace TORLAVAN.Model
{
	public class ContentDownloadProxy : AbstractLoadableProxy
	{
		public static ContentDownloadProxy instance => GetOrCreateProxy<ContentDownloadProxy>();

		/// <summary>
		/// Fixed at true, so every block guarded by it logs.
		/// </summary>
		public bool LoggingEnabled => true;

		#region Public delegates
		public delegate void ContentDownloadProxyDownloadEvent(ContentGroupDownload download, string message);
		public delegate void ContentDownloadProxyEvent(object data);

		/// <summary>
		/// Added, start, complete and stopped pass an empty message, failed passes the bundle's
		/// error; Added also fires when Download finds the group already queued.
		/// </summary>
		public event ContentDownloadProxyDownloadEvent EventDownloadAdded;
		public event ContentDownloadProxyDownloadEvent EventDownloadStart;
		public event ContentDownloadProxyDownloadEvent EventDownloadComplete;
		public event ContentDownloadProxyDownloadEvent EventDownloadFailed;
		public event ContentDownloadProxyDownloadEvent EventDownloadStopped;
		/// <summary>
		/// Raised by Delete(IContentGroup) with the deleted group as its argument.
		/// </summary>
		public event ContentDownloadProxyEvent EventDeleted;
		#endregion

		#region Public properties
		/// <summary>
		/// Set to true in Awake; when false, Load skips the store paths, history and bundle info
		/// and runs only FinishLoad.
		/// </summary>
		public bool IsEnabled { get; private set; }

		/// <summary>
		/// Replaced by a new list on every Load and Disable. The download loop removes the head
		/// before making it currentDownload, and Download with moveToTop puts a running download
		/// back at index 1.
		/// </summary>
		public List<ContentGroupDownload> downloadQueue { get; private set; }
		public ContentGroupDownload currentDownload { get; private set; }

		/// <summary>
		/// File names are appended to it by plain concatenation, as in assetStorePath +
		/// "bundleInfo.txt".
		/// </summary>
		public string assetStorePath { get; private set; }
		/// <summary>
		/// Set by CheckVersion during Load and passed to every bundle download and to DownloadPath
		/// for bundleInfo.txt.
		/// </summary>
		public string AssetRootFolder { get; set; }
		#endregion

		const string KEY_DELETED = "keyContentDownloadProxyDeleted";

		/// <summary>
		/// Bundle version last seen, kept in PlayerPrefs under "assetversion"; reads as an empty
		/// string when nothing has been saved.
		/// </summary>
		static string AssetBundleVersion
		{
			get { return PlayerPrefs.GetString("assetversion", ""); }
			set { PlayerPrefs.SetString("assetversion", value); }
		}

		/// <summary>
		/// Path of the history file, one encoded downloaded bundle per line; set in Load when
		/// enabled, or by DeleteAllContent if still null.
		/// </summary>
		string kAssetHistoryPath;

		/// <summary>
		/// Runs in Load before the history file is read, so a wipe done here is written to the
		/// history file by DeleteAllContent before LoadAssetHistory reads it.
		/// </summary>
		void CheckVersion()
		{
			string s = ApplicationInfo.AssetBundleVersionId;

			if (!AssetBundleVersion.Equals(s))
			{
				Debug.LogWarning("Version missmatch: " + s + " vs. " + AssetBundleVersion + ". Deleting all asset bundles.");
				instance.DeleteAllContent();
				AssetBundleVersion = s;
			}

			// Set on every call, whether or not the version matched.
			AssetRootFolder = ApplicationInfo.RootPath;
		}

		protected void Awake()
		{
			IsEnabled = true;
		}

		public override void Load()
		{
			if (IsDone)
			{
				// Stops coroutines running on this component, such as an earlier RoutineLoad or
				// FinishLoad, before the lists they use are cleared.
				StopAllCoroutines();
				// The bundle info and history are read afresh below, not added to what is held.
				_assetBundleNames.Clear();
				_assetBundleHashes.Clear();
				_assetBundleSizes.Clear();
				_downloadedAssets.Clear();
				_missingAssets.Clear();
			}

			base.Load();

			CheckVersion();
			// The downloader lists are searched with Contains and IndexOf against this single
			// probe after its assetBundleName is set, so lookups depend on how
			// AssetBundleDownloader compares instances and the probe must exist before any lookup.
			_lookupDownload = new AssetBundleDownloader();
			downloadQueue = new List<ContentGroupDownload>();

			if (IsEnabled)
			{
				assetStorePath = AssetBundleUtils.GetStorePath();
				kAssetHistoryPath = AssetBundleUtils.GetAssetHistoryPath();

				if (LoggingEnabled)
				{
					Debug.LogFormat("[ContentDownloadProxy] Store to: {0}", assetStorePath);
				}

				// Must run before RoutineLoad reaches FinishLoad, since ProcessAssetBundle treats
				// every bundle not read from the history as missing.
				LoadAssetHistory();

				StartCoroutine(RoutineLoad());
			}
			else
			{
				StartCoroutine(FinishLoad());
			}
		}

		/// <summary>
		/// Waits for Unity's cache to be ready, then fills the bundle info and, when online,
		/// downloads the manifest; success continues in FinishLoad, failure goes to
		/// DispatchFailedToLoad.
		/// </summary>
		IEnumerator RoutineLoad()
		{
			while (!Caching.ready)
			{
				yield return null;
			}

			// The platform folder name is also the name used for the manifest bundle below.
			string pathPlatform = AssetBundleUtils.GetPlatformFolder();

			if (BackendProxy.instance.IsOnline)
			{
				bool success = false;
				string error = string.Empty;

				// The file name is joined to DownloadPath's result without a separator.
				string path = AssetBundleUtils.DownloadPath(AssetRootFolder);
				path += "bundleInfo.txt";

				Debug.Log("STARTING DOWNLOAD FROM PATH: " + path);

				yield return BaseWebFrontEndServiceProxy.WaitForServerCallback(tracker =>
				{
					CdnProxy.instance.GetDependency(path, (frontEndAction, response) =>
					{
						if (frontEndAction == BackendProxy.FrontEndAction.Continue)
						{
							string destFilePath = assetStorePath + "bundleInfo.txt";
							// The response is saved before parsing so the offline branch can read
							// this copy on a later run; it is parsed from the file, not from the
							// response bytes.
							FileSystemProxy.instance.WriteAllBytes(destFilePath, response.byteData);

							string bundleInfoData = FileSystemProxy.instance.ReadAllText(destFilePath, FileSystemProxy.ErrorResponse.ShowPopup);
							ParseBundleInfo(bundleInfoData);

							tracker.Finish(HttpStatusCode.OK);
						}
						else
						{
							// Falls back to a generic message when the response carries no error
							// text.
							error = !string.IsNullOrEmpty(response.error) ? response.error : "Unexpected error encountered";

							tracker.Finish(HttpStatusCode.NotFound);

							DispatchFailedToLoad(error, false);
						}
					}, this, BackendRequest.FailureResponse.Block);
				});

				// Load manifest
				AssetBundleDownloader manifestDownload = new AssetBundleDownloader(pathPlatform, AssetBundleDownloadType.Download, 0);
				// Yielding on the nested coroutine suspends RoutineLoad until the manifest
				// download ends; the size of 0 passed above means no remote size is known for it.
				yield return StartCoroutine(manifestDownload.Download(AssetRootFolder));

				if (manifestDownload.Success)
				{
					// Records the manifest as downloaded, with its bundleInfo hash when listed,
					// and rewrites the history file.
					FinishDownload(manifestDownload);

					if (LoggingEnabled)
					{
						Debug.Log("[ContentDownloadProxy] Loaded manifest");
					}

					success = true;

					// FinishLoad runs as its own coroutine, so this routine ends without waiting
					// for it.
					StartCoroutine(FinishLoad());
				}
				else
				{
					error = manifestDownload.error;
				}

				if (!success)
				{
					DispatchFailedToLoad(error, false);
				}
			}
			else
			{
				try
				{
					// Reads the copy saved by an earlier online load; ErrorResponse.Exception lets
					// a missing file reach the catch below.
					string destFilePath = assetStorePath + "bundleInfo.txt";
					string bundleInfoData = FileSystemProxy.instance.ReadAllText(destFilePath, FileSystemProxy.ErrorResponse.Exception);
					ParseBundleInfo(bundleInfoData);
					StartCoroutine(FinishLoad());
				}
				catch (Exception e)
				{
					Debug.LogErrorFormat("[ContentDownloadProxy] Failed to load : {0}", e.Message);
					DispatchFailedToLoad("We're missing the manifest file and we're offline", false);
				}
			}

			yield return null;
		}

		/// <summary>
		/// Replaces the queue and dispatches loaded directly, without FinishLoad or
		/// AssetBundleService setup.
		/// </summary>
		public void Disable()
		{
			downloadQueue = new List<ContentGroupDownload>();
			DispatchLoaded();
		}

		/// <summary>
		/// Runs after the bundle info is parsed, or at once when disabled.
		/// </summary>
		IEnumerator FinishLoad()
		{
			if (IsEnabled)
			{
				if (LoggingEnabled)
				{
					Debug.LogFormat("[ContentDownloadProxy] Loaded: {0} downloaded", _downloadedAssets.Count);
				}
			}
			else
			{
				Debug.Log("[ContentDownloadProxy] Disabled");
			}

			// Load is reported only after AssetBundleService finishes its setup, and success
			// depends on its IsSetup flag rather than on anything checked here.
			AssetBundleService.Setup();

			while (!AssetBundleService.IsDone)
			{
				yield return null;
			}

			// Builds _missingAssets, so every bundle listed in bundleInfo but absent from the
			// history gets an entry the download loop can use.
			for (int i = 0; i < _assetBundleNames.Count; ++i)
			{
				ProcessAssetBundle(_assetBundleNames[i]);
			}

			if (IsEnabled)
			{
				SaveAssetHistory();
			}

			if (AssetBundleService.IsSetup)
			{
				DispatchLoaded();
			}
			else
			{
				DispatchFailedToLoad("Failed to start AssetBundleService", false);
			}
		}

		/// <summary>
		/// Bundle names in bundleInfo order, including empty names from blank lines;
		/// ProcessAssetBundle skips those.
		/// </summary>
		List<string> _assetBundleNames = new List<string>();
		/// <summary>
		/// Bundles recorded as stored locally; this list is what the history file holds.
		/// </summary>
		List<AssetBundleDownloader> _downloadedAssets = new List<AssetBundleDownloader>();
		/// <summary>
		/// Listed bundles not stored yet; FinishDownload and Delete move entries between this list
		/// and _downloadedAssets.
		/// </summary>
		List<AssetBundleDownloader> _missingAssets = new List<AssetBundleDownloader>();
		/// <summary>
		/// Hash (second column) and size in bytes (third column) from bundleInfo, keyed by bundle
		/// name.
		/// </summary>
		Dictionary<string, string> _assetBundleHashes = new Dictionary<string, string>();
		Dictionary<string, long> _assetBundleSizes = new Dictionary<string, long>();
		/// <summary>
		/// Probe object reused for name lookups; see Load.
		/// </summary>
		AssetBundleDownloader _lookupDownload;

		/// <summary>
		/// Each line is "name,hash,size" with hash and size optional; for example "maps,h1,2048"
		/// adds maps to the names, h1 to the hashes and 2048 to the sizes. Entries are appended to
		/// what is already held, a name listed twice makes Dictionary.Add throw, and a size that is
		/// not a whole number makes long.Parse throw.
		/// </summary>
		void ParseBundleInfo(string bundleInfoData)
		{
			if (_assetBundleNames == null)
			{
				_assetBundleNames = new List<string>();
			}

			if (_assetBundleHashes == null)
			{
				_assetBundleHashes = new Dictionary<string, string>();
			}

			if (_assetBundleSizes == null)
			{
				_assetBundleSizes = new Dictionary<string, long>();
			}

			// Splitting only on '\n' turns a trailing newline into one more empty line, which adds
			// an empty name and nothing else.
			string[] lines = bundleInfoData.Split('\n');

			foreach (string s in lines)
			{
				string[] data = s.Split(',');
				string name = data[0];
				_assetBundleNames.Add(name);

				if (data.Length > 1)
				{
					_assetBundleHashes.Add(name, data[1]);
				}

				if (data.Length > 2)
				{
					_assetBundleSizes.Add(name, long.Parse(data[2]));
				}
			}
		}

		#region Download
		/// <summary>
		/// Starts the loop that works through downloadQueue; until it runs, queued groups are not
		/// downloaded. Does nothing when disabled.
		/// </summary>
		public void StartPreloading(IContentGroup content = null)
		{
			if (!IsEnabled)
			{
				return;
			}

			instance.StartCoroutine(RoutineDownloadUpdate());
		}

		/// <summary>
		/// Queues each unit not yet fully downloaded as an automatic download in the order from
		/// GenerateUnitDownloadPriority, without moving it ahead of earlier requests; with
		/// downloadClassUnits it then goes over every unit of every level in level order, and
		/// Download finds units already queued through IndexOf.
		/// </summary>
		public void DownloadAllUnits(CourseVO course, bool downloadClassUnits)
		{
			List<UnitVO> units = this.GenerateUnitDownloadPriority(course);

			for (int j = 0; j < units.Count; j++) {
				UnitPreloadVO unitPreloadVO = new UnitPreloadVO(units[j]);
				if (!this.IsDownloaded(unitPreloadVO, true)) {
					Download<UnitDownloadVO>(unitPreloadVO, false, true);
				}
			}

			if (downloadClassUnits)
			{
				foreach (LevelVO level in course.Levels)
				{
					foreach (UnitVO unitVO in level.Units)
					{
						UnitPreloadVO unitPreloadVO = new UnitPreloadVO(unitVO);
						if (!this.IsDownloaded(unitPreloadVO, true))
						{
							Download<UnitDownloadVO>(unitPreloadVO, false, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Collects units level by level up to and including the first locked unit of each level;
		/// the break ends only that level's loop, so later levels are still scanned while units
		/// after a locked one in the same level are left out. currentUnit ends as the last unlocked
		/// unit seen, nextUnit as the last locked unit that stopped a level. Example: one level
		/// with u1, u2 unlocked and u3, u4 locked gives u1, u2, u3, with current u2 and next u3, so
		/// the result is u2, u3, u1.
		/// </summary>
		private List<UnitVO> GenerateUnitDownloadPriority(CourseVO course) {
			UnitVO currentUnit = null;
			UnitVO nextUnit = null;

			List<UnitVO> units = new List<UnitVO>();

			foreach (LevelVO level in course.Levels) {
				foreach (UnitVO unit in level.Units) {
					units.Add(unit);
					if (!StudentProgressProxy.instance.IsUnitLocked(unit)) {
						currentUnit = unit;
					} else {
						nextUnit = unit;
						break;
					}
				}
			}

			//Do not prioritize if the student is not done with unit 1
			if (currentUnit == null) {
				return units;
			}

			// Inserting next first and current second leaves current at index 0 and next at index
			// 1.
			if (nextUnit != null) {
				units.Remove(nextUnit);
				units.Insert(0, nextUnit);
			}

			if (currentUnit != null) {
				units.Remove(currentUnit);
				units.Insert(0, currentUnit);
			}

			return units;
		}

		/// <summary>
		/// The dependency list here only feeds the log line. Returns default while instance.Success
		/// is false, and a request for the group already running returns the running download,
		/// matched by reference to its data.
		/// </summary>
		public T Download<T>(IContentGroup data, bool moveToTop, bool isAutoDownload = false) where T : ContentGroupDownload
		{
			Debug.Log("<color=orange>Starting download "+ data.scene + "</color>");
			AssetBundleList dependencies = new AssetBundleList(true);
			data.GetAssetBundles(dependencies, true);

			Debug.Log("<color=orange>Dependencies " + dependencies.Count + "</color>");

			if (!instance.Success)
			{
				return default(T);
			}

			if (currentDownload != null && currentDownload.data == data)
			{
				// The as cast gives null when the running download is not a T.
				return currentDownload as T;
			}

			// T needs a public constructor taking the content group and the auto-download flag;
			// the new object is kept only when IndexOf finds no equal download in the queue.
			T download = (T)Activator.CreateInstance(typeof(T), data, isAutoDownload);
			int index = downloadQueue.IndexOf(download);

			if (index > -1)
			{
				download = downloadQueue[index] as T;
			}
			else
			{
				downloadQueue.Add(download);
			}

			// Example: queue [A, B] with C running; Download(D, true) leaves [D, C, A, B] with
			// nothing running and C stopped, and the loop starts D on its next pass.
			if (moveToTop)
			{
				downloadQueue.Remove(download);
				downloadQueue.Insert(0, download);

				// The stopped download raises no EventDownloadStopped; it goes back right after
				// the new head so it continues next.
				if (currentDownload != null)
				{
					downloadQueue.Insert(1, currentDownload);
					currentDownload.Stop();
					currentDownload = null;
				}
			}

			if (EventDownloadAdded != null)
			{
				EventDownloadAdded(download, string.Empty);
			}

			return download;
		}

		public ContentGroupDownload Download(IContentGroup data, bool moveToTop, bool isAutoDownload)
		{
			return Download<ContentGroupDownload>(data, moveToTop, isAutoDownload);
		}

		/// <summary>
		/// Adds the bundleInfo sizes of the group's bundles whether downloaded or not; a bundle
		/// with no size column adds 0.
		/// </summary>
		public long GetBytesTotal(IContentGroup group, bool includeDependencies = true)
		{
			long size = 0;
			AssetBundleList downloads = new AssetBundleList(includeDependencies);
			group.GetAssetBundles(downloads, true);

			for (int i = 0, count = downloads.Count; i < count; ++i)
			{
				string assetBundleName = downloads[i];
				if (_assetBundleSizes.ContainsKey(assetBundleName))
				{
					size += _assetBundleSizes[assetBundleName];
				}
			}

			return size;
		}

		/// <summary>
		/// Matches by groupID, checking the running download before the queue; null if neither
		/// holds the group.
		/// </summary>
		public ContentGroupDownload GetDownload(IContentGroup group)
		{
			if (currentDownload != null && currentDownload.data.groupID == group.groupID)
			{
				return currentDownload;
			}

			for (int i = 0; i < downloadQueue.Count; ++i)
			{
				ContentGroupDownload download = downloadQueue[i];
				if (download.data.groupID == group.groupID)
				{
					return download;
				}
			}

			return null;
		}

		/// <summary>
		/// A download that is neither running nor queued is still stopped and still raises
		/// EventDownloadStopped.
		/// </summary>
		public void StopDownload(ContentGroupDownload download)
		{
			if (download != null)
			{
				if (download == currentDownload)
				{
					currentDownload = null;
				}
				else if (downloadQueue.Contains(download))
				{
					downloadQueue.Remove(download);
				}

				download.Stop();

				if (EventDownloadStopped != null)
				{
					EventDownloadStopped(download, string.Empty);
				}
			}
		}

		/// <summary>
		/// Deletes the whole store folder. On success in play mode the downloaded list is reset and
		/// written to the history file at the end; outside play mode the history file is emptied
		/// directly. It also stops every coroutine on the instance, the download loop included.
		/// </summary>
		public void DeleteAllContent(bool safeMode = false)
		{
			if (kAssetHistoryPath == null)
			{
				kAssetHistoryPath = AssetBundleUtils.GetAssetHistoryPath();
			}

			string storePath = AssetBundleUtils.GetStorePath();
			if (FileSystemProxy.instance.Delete(storePath))
			{
				if (instance != null && Application.isPlaying)
				{
					instance._downloadedAssets = new List<AssetBundleDownloader>();
				}
				else
				{
					FileSystemProxy.instance.WriteAllText(kAssetHistoryPath, string.Empty);
				}
			}

			PlayerPrefs.DeleteKey(KEY_DELETED);
			PlayerPrefs.Save();

			if (instance != null && Application.isPlaying)
			{
				instance.StopAllCoroutines();
				instance.SaveAssetHistory();
			}
		}

		/// <summary>
		/// Deletes only bundles whose reference count is at most 1, then lowers the counts; deleted
		/// bundles have already left _downloadedAssets, so only the kept ones are lowered. Example:
		/// a bundle used by two finished groups has count 2, so it stays and drops to 1; deleting
		/// the second group then removes it.
		/// </summary>
		public void Delete(IContentGroup group)
		{
			AssetBundleList files = new AssetBundleList(true);
			group.GetAssetBundles(files, true);

			for (int i = 0; i < files.Count; ++i)
			{
				string assetBundleName = files[i];
				AssetBundleDownloader download = GetAssetDownload(assetBundleName);
				if (download != null && download.referenceCount <= 1)
				{
					Delete(download);
				}
			}

			UpdateReferenceCounts(group, -1);

			if (EventDeleted != null)
			{
				EventDeleted(group);
			}
		}

		/// <summary>
		/// Only bundles in _downloadedAssets are touched; the bundle moves to _missingAssets so a
		/// later download can fetch it again. If an exception is thrown, it is logged and the lists
		/// still hold the bundle as downloaded.
		/// </summary>
		void Delete(AssetBundleDownloader download)
		{
			if (_downloadedAssets.Contains(download))
			{
				try
				{
					FileSystemProxy.instance.Delete(download.localPath);
					download.Delete();
					_downloadedAssets.Remove(download);
					_missingAssets.Add(download);

					if (LoggingEnabled)
					{
						Debug.LogFormat("[ContentDownloadProxy] Deleted asset: {0}", download.assetBundleName);
					}
				}
				catch (Exception e)
				{
					Debug.LogErrorFormat("[ContentDownloadProxy] Failed to remove file: {0}, {1}", download.localPath, e.Message);
				}
			}
		}

		/// <summary>
		/// Matches by groupID against the running download and every queued one.
		/// </summary>
		public bool IsDownloading(IContentGroup data)
		{
			if (currentDownload != null && currentDownload.data.groupID == data.groupID)
			{
				return true;
			}

			for (int i = 0; i < downloadQueue.Count; ++i)
			{
				if (downloadQueue[i].data.groupID == data.groupID)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// False while instance.Success is false. Otherwise every bundle must be in the history
		/// list; the first missing one is logged and ends the check, and a group with no bundles
		/// counts as downloaded.
		/// </summary>
		public bool IsDownloaded(IContentGroup data, bool includeDependencies = true)
		{
			if (!instance.Success)
			{
				return false;
			}

			AssetBundleList downloads = new AssetBundleList(includeDependencies);
			data.GetAssetBundles(downloads, true);

			for (int i = 0; i < downloads.Count; ++i)
			{
				string assetBundleName = downloads[i];
				if (!IsAssetDownloaded(assetBundleName))
				{
					Debug.LogWarning("Bundle missing: "+ assetBundleName);
					return false;
				}
			}

			return true;
		}

		public bool IsAssetDownloaded(string assetBundleName)
		{
			_lookupDownload.assetBundleName = assetBundleName;
			return _downloadedAssets.Contains(_lookupDownload);
		}

		/// <summary>
		/// Only names that had a hash column in bundleInfo count.
		/// </summary>
		public bool HasAsset(string assetBundleName)
		{
			return _assetBundleHashes.ContainsKey(assetBundleName);
		}

		/// <summary>
		/// Clamps at 0, so lowering a count of 0 leaves 0; bundles not in _downloadedAssets are
		/// skipped, and the history file is rewritten afterwards.
		/// </summary>
		void UpdateReferenceCounts(IContentGroup data, int amount)
		{
			AssetBundleList downloads = new AssetBundleList(true);
			data.GetAssetBundles(downloads, true);

			for (int i = 0; i < downloads.Count; ++i)
			{
				string assetBundleName = downloads[i];
				AssetBundleDownloader download = GetAssetDownload(assetBundleName);
				if (download != null)
				{
					download.referenceCount = Mathf.Max(download.referenceCount + amount, 0);
				}
			}

			SaveAssetHistory();
		}

		/// <summary>
		/// Marks the bundle complete with its bundleInfo hash when one is listed, moves it from
		/// missing to downloaded without duplicates, and rewrites the history file after each
		/// bundle, so bundles finished before an interrupted group download stay recorded.
		/// </summary>
		void FinishDownload(AssetBundleDownloader asset)
		{
			if(_assetBundleHashes.ContainsKey(asset.assetBundleName))
			{
				asset.SetComplete(_assetBundleHashes[asset.assetBundleName]);
			}
			
			if (_missingAssets.Contains(asset))
			{
				_missingAssets.Remove(asset);
			}

			if (!_downloadedAssets.Contains(asset))
			{
				_downloadedAssets.Add(asset);
			}

			SaveAssetHistory();
		}

		/// <summary>
		/// Runs until stopped, doing one step per pass: download the next bundle of the running
		/// group, finish the group when none are left, or start the head of the queue; each pass
		/// ends with a one-frame yield.
		/// </summary>
		IEnumerator RoutineDownloadUpdate()
		{
			while (true)
			{

				// Waits frame by frame while instance.Success is false.
				if (!instance.Success)
				{
					yield return null;

					continue;
				}

				if (currentDownload != null)
				{
					AssetBundleDownloader asset = currentDownload.GetNextDownloader();

					if (asset != null)
					{
						if (LoggingEnabled)
						{
							Debug.LogFormat("[ContentDownloadProxy] Downloading asset: {0}", asset.assetBundleName);
						}

						// The running download may be stopped or replaced during this wait, which
						// is why currentDownload is checked again below.
						yield return instance.StartCoroutine(asset.Download(AssetRootFolder));

						if (asset.Success)
						{
							if (LoggingEnabled)
							{
								Debug.LogFormat("[ContentDownloadProxy] Downloaded asset: {0}", asset.assetBundleName);
							}

							FinishDownload(asset);
						}
						else if (currentDownload != null && asset.error != "Download canceled")
						{
							Debug.LogErrorFormat("[ContentDownloadProxy] Failed to download asset: {0}, {1}", asset.assetBundleName, asset.error);

							currentDownload.Finish(false);
							ContentGroupDownload temp = currentDownload;
							currentDownload = null;

							if (EventDownloadFailed != null)
							{
								EventDownloadFailed(temp, asset.error);
							}
						}
					}
					else
					{
						if (LoggingEnabled)
						{
							Debug.LogFormat("[ContentDownloadProxy] Downloaded: {0}", currentDownload.data);
						}

						currentDownload.Finish(true);
						// Counts rise once for each bundle of the group in _downloadedAssets,
						// including bundles stored before this download.
						UpdateReferenceCounts(currentDownload.data, 1);

						// currentDownload is cleared before the event, so handlers see no running
						// download.
						ContentGroupDownload temp = currentDownload;
						currentDownload = null;

						if (EventDownloadComplete != null)
						{
							EventDownloadComplete(temp, string.Empty);
						}

						currentDownload = null;
					}
				}
				else if (downloadQueue.Count > 0)
				{
					currentDownload = downloadQueue[0];
					downloadQueue.RemoveAt(0);

					Debug.Log("<color=green>"+ currentDownload +"</color>");

					AssetBundleList files = new AssetBundleList(true);
					currentDownload.data.GetAssetBundles(files, true);

					List<AssetBundleDownloader> missingAssets = new List<AssetBundleDownloader>();
					for (int i = 0; i < files.Count; ++i)
					{
						string assetBundleName = files[i];
						if (!IsAssetDownloaded(assetBundleName))
						{
							// Returns null for a name with no entry in _missingAssets, so the list
							// can hold nulls, which the log below guards against.
							missingAssets.Add(GetMissingAssetDownload(assetBundleName));
						}
					}

					for(int j = 0; j < missingAssets.Count; j++)
					{
						Debug.Log("Asset bundle '"+ missingAssets[j]?.assetBundleName+"' remote file size: " + missingAssets[j]?.remoteFileSize + ".");
					}

					Debug.Log("Available size: " + FileSystemProxy.instance.GetDiskSpaceAvailable());
					Debug.Log("Required size: " + ContentGroupDownload.GetTotalSizeRemote(missingAssets));

					// The required size is the sum of the missing bundles' remote sizes from
					// bundleInfo.
					if(FileSystemProxy.instance.HasEnoughDiskSpace(ContentGroupDownload.GetTotalSizeRemote(missingAssets)) == false)
					{
						Debug.Log("<color=red>NOT ENOUGH DISK SPACE, aborting download </color>");
						// Rounded up to whole megabytes, for example 3,200,000 bytes gives 3.05
						// and so "4mb"; confirming the popup logs the user out.
						string requiredDiskSpace = Mathf.CeilToInt((float)ContentGroupDownload.GetTotalSizeRemote(missingAssets) /1024/1024)+ "mb";
						string availableDiskSpace = Mathf.CeilToInt((float) FileSystemProxy.instance.GetDiskSpaceAvailable() / 1024/1024).ToString()+ "mb";

						ErrorPopupProxy.instance.OpenProxyErrorPopup("Disk full", this, "Required diskspace: "+ requiredDiskSpace +". Available diskspace: " + availableDiskSpace+".",() => {
							UserProxy.instance.Logout();
						});
						// The group stays as currentDownload without being started; only its
						// listeners are cleared.
						currentDownload.ClearListeners();
					}
					else
					{
						currentDownload.Start(missingAssets);

						Debug.Log("<color=green>Started downloading" + currentDownload + "</color>");

						if (LoggingEnabled)
						{
							Debug.LogFormat("[ContentDownloadProxy] Downloading: {0}, assets missing: {1}", currentDownload.data, missingAssets.Count);
						}

						if (EventDownloadStart != null)
						{
							EventDownloadStart(currentDownload, string.Empty);
						}
					}
				}

				yield return null;
			}
		}

		/// <summary>
		/// Returns the stored instance, which carries the reference count, not the probe.
		/// </summary>
		AssetBundleDownloader GetAssetDownload(string assetBundleName)
		{
			_lookupDownload.assetBundleName = assetBundleName;
			int index = _downloadedAssets.IndexOf(_lookupDownload);
			if (index > -1)
			{
				return _downloadedAssets[index];
			}

			return null;
		}

		AssetBundleDownloader GetMissingAssetDownload(string assetBundleName)
		{
			_lookupDownload.assetBundleName = assetBundleName;
			int index = _missingAssets.IndexOf(_lookupDownload);
			if (index > -1)
			{
				return _missingAssets[index];
			}

			return null;
		}

		/// <summary>
		/// Adds one downloader per non-empty line to what _downloadedAssets already holds; Load
		/// clears the list first on a reload.
		/// </summary>
		void LoadAssetHistory()
		{
			string[] lines = FileSystemProxy.instance.ReadAllLines(kAssetHistoryPath, FileSystemProxy.ErrorResponse.Ignore);
			foreach (string line in lines)
			{
				if (!string.IsNullOrEmpty(line))
				{
					_downloadedAssets.Add(new AssetBundleDownloader(line));
				}
			}
		}

		/// <summary>
		/// Rewrites the whole file, one Encode result per line ended by '\n', which
		/// LoadAssetHistory reads back.
		/// </summary>
		void SaveAssetHistory()
		{
			StringBuilder sb = new StringBuilder();
			for(int i = 0; i < _downloadedAssets.Count; i++)
			{
				AssetBundleDownloader download = _downloadedAssets[i];
				sb.AppendFormat("{0}\n", download.Encode());
			}

			FileSystemProxy.instance.WriteAllText(kAssetHistoryPath, sb.ToString());
		}
		#endregion

		/// <summary>
		/// Files a bundle listed in bundleInfo as missing when the history has no record of it,
		/// with its bundleInfo size or 0; since only bundles not downloaded are added, every entry
		/// it adds has type Download, and Contains keeps a name from being added twice.
		/// </summary>
		void ProcessAssetBundle(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return;
			}

			bool assetDownloaded = false;
			AssetBundleDownloadType downloadType = AssetBundleDownloadType.Stored;

			if (IsAssetDownloaded(name))
			{
				assetDownloaded = true;
			}
			else
			{
				downloadType = AssetBundleDownloadType.Download;
			}

			if (!assetDownloaded)
			{
				if (LoggingEnabled)
				{
					Debug.LogFormat("[ContentDownloadProxy] Missing: {0}, {1}", name, downloadType);
				}

				long remoteSize = _assetBundleSizes.ContainsKey(name) ? _assetBundleSizes[name] : 0;
				AssetBundleDownloader download = new AssetBundleDownloader(name, downloadType, remoteSize);

				if (!_missingAssets.Contains(download))
				{
					_missingAssets.Add(download);
				}
			}
		}
	}
}
