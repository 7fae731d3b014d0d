using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TORLAVAN.Model.Data;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TORLAVAN.Model.Services
{
	/// <summary>
	/// Loads the asset bundles of one content group from the local store through
	/// AssetBundleService: first its bundles, then the bundle of its scene, then its scene (added to
	/// the open ones). Unload closes the scene again.
	/// </summary>
	public class ContentGroupLoader
	{
		const string kSceneTag = "scene";

		public IContentGroup content { get; private set; }
		public ContentLoaderState state { get; private set; }
		public string error { get; private set; }

		public bool IsDone
		{
			get { return state == ContentLoaderState.Done; }
		}

		/// <summary>
		/// Progress of the current stage, 0 to 1.
		/// </summary>
		public float progress
		{
			get
			{
				if (IsDone)
				{
					return 1f;
				}
				return _stageLoaders.Count == 0 ? 0f : _stageLoaders.Average(l => l.progress);
			}
		}

		Scene _scene;
		List<string> _bundles = new List<string>();
		List<AssetBundleLoader> _stageLoaders = new List<AssetBundleLoader>();

		public ContentGroupLoader(IContentGroup content)
		{
			this.content = content;
			state = ContentLoaderState.NotStarted;
		}

		/// <summary>
		/// On failure error is set, onError called and the loader is Done.
		/// </summary>
		public IEnumerator Load(Action onError)
		{
			AssetBundleList list = new AssetBundleList(true);
			content.GetAssetBundles(list, false);
			string sceneBundle = string.IsNullOrEmpty(content.scene) ? null : content.GetAssetBundleForTag(kSceneTag);

			List<string> names = list.ToArray().Where(n => n != sceneBundle).ToList();
			state = ContentLoaderState.LoadingBundlesAndData;
			yield return LoadBundles(names);

			if (error == null && !string.IsNullOrEmpty(content.scene))
			{
				state = ContentLoaderState.LoadingScene;
				if (sceneBundle != null && ContentDownloadProxy.instance.HasAsset(sceneBundle))
				{
					yield return LoadBundles(new List<string> { sceneBundle });
				}
				if (error == null)
				{
					yield return SceneManager.LoadSceneAsync(content.scene, LoadSceneMode.Additive);
					_scene = SceneManager.GetSceneByName(content.scene);
				}
			}

			state = ContentLoaderState.Done;
			if (error != null)
			{
				Debug.LogErrorFormat("[ContentGroupLoader] {0}: {1}", content, error);
				onError?.Invoke();
			}
		}

		/// <summary>
		/// Dependencies are held as bundles of the group too, so that every loader gets updated.
		/// </summary>
		IEnumerator LoadBundles(List<string> names)
		{
			names = names.Concat(names.SelectMany(AssetBundleService.GetAssetBundleDependencies)).Distinct().ToList();
			_bundles.AddRange(names);
			_stageLoaders = names.Select(AssetBundleService.LoadAssetBundle).ToList();

			// Update() on every loader each frame: true while one is still loading.
			while (_stageLoaders.Select(l => l.Update()).ToList().Contains(true))
			{
				yield return null;
			}

			AssetBundleLoader failed = _stageLoaders.FirstOrDefault(l => !l.Success || l.assetBundle == null);
			if (failed != null)
			{
				error = "Failed to load asset bundle " + failed.assetBundleName;
			}
		}

		/// <summary>
		/// Closes the scene this loader opened and releases every bundle it loaded, destroying the
		/// assets loaded from them.
		/// </summary>
		public void Unload()
		{
			if (_scene.isLoaded)
			{
				SceneManager.UnloadSceneAsync(_scene);
			}
			foreach (string name in _bundles)
			{
				AssetBundleService.UnloadAssetBundle(name, true, true);
			}
			_bundles.Clear();
			_stageLoaders.Clear();
		}
	}
}
