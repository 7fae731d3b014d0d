using System;
using System.Collections.Generic;

using TORLAVAN.Content;


namespace TORLAVAN.Model.Services
{
	/// <summary>
	/// Models a AssetBundle List that can include it's dependencies in the final list. It removes any duplicate and it's dependencies based on entry order.
	/// If Include Dependencies is false then each result is added to the list if not already in it.
	/// If Include Dependencies is true then each result is added and it's dependencies are added if not already present.
	/// </summary>
	public class AssetBundleList
	{
		/// <summary>
		/// When true, every bundle added by name also brings in its dependencies.
		/// </summary>
		bool _includeDependencies;
		List<string> _assetBundles;

		public AssetBundleList (bool includeDependencies)
		{
			_assetBundles = new List<string> ();
			_includeDependencies = includeDependencies;

		}

		public string this [int key]
		{
			get { return _assetBundles [key]; }
		}

		public int Count
		{
			get { return _assetBundles.Count; }			
		}

		public string[] ToArray()
        {
            return _assetBundles.ToArray();
        }

		public void Clear () 
		{
			_assetBundles.Clear ();
		}

		public bool Contains (string assetBundle)
		{
            return _assetBundles.Contains(assetBundle);
		}

		public void AddAssetBundle (string assetBundleName) 
		{
			// Dependencies are added even when Add rejected the bundle itself.
			this.Add (assetBundleName);

			if (this._includeDependencies)
				this.AddDependencies (assetBundleName);
		}

		public void AddAssetBundle (AssetReference assetReference) 
		{
			// A reference with a null or empty bundle name is ignored.
			if ( !string.IsNullOrEmpty(assetReference.assetBundle))
			{
				this.Add (assetReference.assetBundle);

				if (this._includeDependencies)
					this.AddDependencies (assetReference.assetBundle);
			}
		}

		public void AddAssetBundles (IList<string> assetBundles)
		{
			for (int i = 0, imax = assetBundles.Count; i < imax; i++) 
			{
				this.AddAssetBundle (assetBundles [i]);
			}
		}

		public void AddAssetBundles (IList<AssetBundleReference> assetBundles, bool isDownload)
		{
			for (int i = 0, imax = assetBundles.Count; i < imax; i++) 
			{
				var r = assetBundles [i];
				// When not downloading, only references marked unpack are added.
				if ( isDownload || r.unpack )
                    this.AddAssetBundle (r.assetBundle);
			}
		}

		public void AddAll (AssetBundleList list) 
		{
			// Dependencies are expanded only when this list includes them and the source list does
			// not. Otherwise entries are copied in order.
			if ( this._includeDependencies && !list._includeDependencies)
			{
				for( int i = 0, imax = list.Count; i < imax; i++) 
				{
					this.AddAssetBundle( list[i] );
				}
			}
			else
			{
				for( int i = 0, imax = list.Count; i < imax; i++) 
				{
					this.Add( list[i] );
				}			
			}
		}

		/// <summary>
		/// Skips duplicates and bundles that ContentDownloadProxy does not have, so Count can be
		/// lower than the number of names offered. Contains is linear, so building the list is
		/// quadratic in its size.
		/// </summary>
		void Add (string assetBundleName) 
		{
            if (!_assetBundles.Contains(assetBundleName) && ContentDownloadProxy.instance.HasAsset(assetBundleName))
            {
				_assetBundles.Add (assetBundleName);
			}
		}

		void AddDependencies (string assetBundleName) 
		{
			// Each returned dependency goes through Add without recursing, so this list adds no
			// dependencies of dependencies.
			string[] dependancies = AssetBundleService.GetAssetBundleDependencies (assetBundleName);

			for ( int i = 0, imax = dependancies.Length; i < imax; i++ )
			{
				this.Add (dependancies[i]);
			}
		}
	}
}
