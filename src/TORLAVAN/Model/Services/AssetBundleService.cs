using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TORLAVAN.Model.Services
{
	/// <summary>
	/// Loads asset bundles from the local store (baseURL) with their dependencies, which the
	/// platform's manifest bundle lists. A bundle stays loaded while any load holds it: each
	/// LoadAssetBundle is matched by one UnloadAssetBundle.
	/// </summary>
	public static class AssetBundleService
	{
		const string kManifestAssetName = "AssetBundleManifest";

		static AssetBundleManifest _manifest;
		static readonly Dictionary<string, AssetBundleLoader> _loaders = new Dictionary<string, AssetBundleLoader>();
		static readonly Dictionary<string, int> _references = new Dictionary<string, int>();

		public static bool IsDone { get; private set; }

		/// <summary>
		/// True once the platform manifest has been read.
		/// </summary>
		public static bool IsSetup { get; private set; }

		/// <summary>
		/// The store folder the bundles load from, ending in "/".
		/// </summary>
		public static string baseURL { get; private set; }

		/// <summary>
		/// Reads the platform manifest bundle from the store; it is read again on every call, so a
		/// newly downloaded manifest replaces the old one.
		/// </summary>
		public static void Setup()
		{
			IsDone = false;
			baseURL = AssetBundleUtils.GetStorePath();

			string manifestPath = baseURL + AssetBundleUtils.GetPlatformFolder();
			AssetBundle bundle = File.Exists(manifestPath) ? AssetBundle.LoadFromFile(manifestPath) : null;
			if (bundle != null)
			{
				_manifest = bundle.LoadAsset<AssetBundleManifest>(kManifestAssetName);
				bundle.Unload(false);
			}
			else
			{
				Debug.LogError("[AssetBundleService] Missing manifest bundle: " + manifestPath);
			}

			IsSetup = _manifest != null;
			IsDone = true;
		}

		/// <summary>
		/// Every bundle the named one needs, directly or not; none before Setup.
		/// </summary>
		public static string[] GetAssetBundleDependencies(string assetBundleName)
		{
			return _manifest != null ? _manifest.GetAllDependencies(assetBundleName) : new string[0];
		}

		/// <summary>
		/// Starts loading the bundle and its dependencies, or returns the loader that already holds
		/// it. The loader waits for its dependencies; its Update must be called until it is Complete.
		/// </summary>
		public static AssetBundleLoader LoadAssetBundle(string assetBundleName)
		{
			AssetBundleLoader loader = Hold(assetBundleName);
			foreach (string dependency in GetAssetBundleDependencies(assetBundleName))
			{
				loader.AddDependency(Hold(dependency));
			}
			return loader;
		}

		static AssetBundleLoader Hold(string assetBundleName)
		{
			if (!_loaders.TryGetValue(assetBundleName, out AssetBundleLoader loader))
			{
				loader = new AssetBundleLoader(assetBundleName);
				loader.Start(false);
				_loaders[assetBundleName] = loader;
				_references[assetBundleName] = 0;
			}
			_references[assetBundleName]++;
			return loader;
		}

		/// <summary>
		/// Loads an asset from a bundle. A bundle not yet loaded is loaded at once (with its
		/// dependencies when loadDependencies is set) and stays loaded. Null when the bundle or the
		/// asset is missing, or while the bundle is still loading.
		/// </summary>
		public static T LoadAsset<T>(string assetName, string assetBundleName, bool loadDependencies = true) where T : Object
		{
			if (!_loaders.ContainsKey(assetBundleName))
			{
				if (loadDependencies)
				{
					foreach (string dependency in GetAssetBundleDependencies(assetBundleName))
					{
						LoadNow(dependency);
					}
				}
				LoadNow(assetBundleName);
			}

			AssetBundle bundle = _loaders[assetBundleName].assetBundle;
			if (bundle == null)
			{
				Debug.LogErrorFormat("[AssetBundleService] Bundle not loaded: {0} (asset {1})", assetBundleName, assetName);
				return null;
			}
			return bundle.LoadAsset<T>(assetName);
		}

		static void LoadNow(string assetBundleName)
		{
			if (!_loaders.ContainsKey(assetBundleName))
			{
				AssetBundle bundle = AssetBundle.LoadFromFile(baseURL + assetBundleName);
				_loaders[assetBundleName] = new AssetBundleLoader(assetBundleName, bundle);
				_references[assetBundleName] = 0;
			}
			_references[assetBundleName]++;
		}

		/// <summary>
		/// Releases one hold on the bundle (and on its dependencies with unloadDependencies); a bundle
		/// no longer held is unloaded, with the assets loaded from it when unloadAllLoadedObjects is
		/// set.
		/// </summary>
		public static void UnloadAssetBundle(string assetBundleName, bool unloadAllLoadedObjects, bool unloadDependencies)
		{
			if (unloadDependencies)
			{
				foreach (string dependency in GetAssetBundleDependencies(assetBundleName))
				{
					Release(dependency, unloadAllLoadedObjects);
				}
			}
			Release(assetBundleName, unloadAllLoadedObjects);
		}

		static void Release(string assetBundleName, bool unloadAllLoadedObjects)
		{
			if (!_loaders.TryGetValue(assetBundleName, out AssetBundleLoader loader) || --_references[assetBundleName] > 0)
			{
				return;
			}

			if (loader.assetBundle != null)
			{
				loader.assetBundle.Unload(unloadAllLoadedObjects);
			}
			loader.Dispose();
			_loaders.Remove(assetBundleName);
			_references.Remove(assetBundleName);
		}
	}
}
