using System.Collections.Generic;

using TORLAVAN.Content;
using TORLAVAN.Model.Services;


namespace TORLAVAN.Model.Data.Content
{

	/// <summary>
	/// One unit of lessons. groupID is the unitID, so downloads are grouped per unit.
	/// </summary>
	public sealed class UnitVO : IContentGroup 
	{
        public ContentManifest manifest { get; private set; }

        public readonly string unitID;
        public readonly string assetID;
		public readonly string assetURI;
		public readonly List<LessonVO> lessons;
		public readonly string title;
		public readonly string label;

        public string state;

		/// <summary>
		/// Fetched from DataProxy by assetID on first use and reused afterwards. A null result is
		/// fetched again on the next call.
		/// </summary>
		private TORLAVAN.Content.IslandAsset cachedAsset;

		
		public UnitVO (string unitID, string assetID, string assetURI, List<LessonVO> lessons, string title, string label)
		{
			this.unitID = unitID;
			this.assetID = assetID;
			this.assetURI = assetURI;
			this.lessons = lessons;
			this.title = title;
			this.label = label;

		}

		/// <summary>
		/// Passed to every asset lookup; it is null until this is called.
		/// </summary>
		public void SetManifest (ContentManifest manifest)
		{
			this.manifest = manifest;
		}

		/// <summary>
		/// The groupID is used by the download process to identify what content to download when all is or partially downloaded
		/// </summary>
		/// <value>The group ID.</value>
		public string groupID
		{
			get { return this.unitID; }
		}

		/// <summary>
		/// Gets the AssetBundle filename associated with the passed tag.
		/// </summary>
		/// <returns>The asset bundle for tag.</returns>
		/// <param name="tag">Tag.</param>
		public string GetAssetBundleForTag(string tag)
		{
			if ( this.cachedAsset == null )
			{
                this.cachedAsset = DataProxy.instance.GetIslandAsset(this.assetID);
	        }

			// There is no null check here, so an assetID that DataProxy does not know throws.
			return cachedAsset.GetAssetBundleForTag( manifest, tag );
		}

		public void GetAssetBundles (AssetBundleList assets, bool isDownload)
		{
            if (this.cachedAsset == null)
            {
                this.cachedAsset = DataProxy.instance.GetIslandAsset(this.assetID);
            }

			// An unknown asset adds nothing to the list.
			if (this.cachedAsset != null )
			{
				this.cachedAsset.GetAssetBundles(manifest, assets, isDownload);
			}
		}


		public string scene
		{
			get 
            {
                if (this.cachedAsset == null)
                {
                    this.cachedAsset = DataProxy.instance.GetIslandAsset(this.assetID);
                }

                if (this.cachedAsset == null)
                {
                    return "";
                }

                return this.cachedAsset.scene;
            }
		}


	}
}
