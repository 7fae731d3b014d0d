/*
 * Island content asset holding sprite and preview references, intro and outro prefabs and a scene
 * name. It also acts as a content group whose asset bundles come from a content manifest, looked
 * up by the island id. The overloads without a manifest use the current course's manifest from
 * CourseProxy; the others take one explicitly.
 */
namespace TORLAVAN.Content
{
	using System;
	using TORLAVAN.Islands;
	using TORLAVAN.Model;
	using TORLAVAN.Model.Data;
	using TORLAVAN.Model.Services;
	using UnityEngine;
	using UnityEngine.Serialization;

	[CreateAssetMenu( menuName = "Content/Island")]
	public class IslandAsset : AbstractContentAsset, IContentGroup
	{
		
		[HeaderAttribute("Assets")]
		[SerializeField,AssetReference(typeof(Sprite))]
		private AssetReference	_spriteFullsize;
		
		[SerializeField,AssetReference(typeof(Sprite))]
		private AssetReference 	_spriteOverviewIcon ;
		
		[SerializeField,AssetReference(typeof(UnitArea))]
		private AssetReference 	_islandPreviewPrefab;
		
		[SerializeField] private GameObject introAnimationPrefab;
		[SerializeField] private GameObject outroAnimationPrefab;
		
		[HeaderAttribute("Scene")]
		[SerializeField,FormerlySerializedAs("_scene")]
		private string			_sceneName;
		
		public string scene { get { return _sceneName; } }

		public AssetReference spriteFullsize { get { return _spriteFullsize; } }

		public AssetReference spriteOverviewIcon { get { return _spriteOverviewIcon; } }

		public AssetReference islandPreviewPrefab { get { return _islandPreviewPrefab; } }

		public GameObject IntroAnimationPrefab => introAnimationPrefab;

		public GameObject OutroAnimationPrefab => outroAnimationPrefab;

		/// <summary>
		/// Joins the Unity object name and the id. For example, an asset named Reef with id 4 gives
		/// "Reef:4".
		/// </summary>
		public string groupID
		{
			get { return $"{name}:{id}"; }
		}
		
		public void GetAssetBundles(AssetBundleList assets, bool isDownload)
		{
			var manifest = CourseProxy.instance.CurrentCourse.Manifest;
			GetAssetBundles(manifest, assets, isDownload);
		}


		public void GetAssetBundles(ContentManifest manifest, AssetBundleList assets, bool isDownload)
		{
			// The isDownload flag is passed through unchanged to the list.
			AssetBundleReference[] references = manifest.GetBundlesForIsland(id);
			assets.AddAssetBundles(references, isDownload);
		}

		public string GetAssetBundleForTag(string tag)
		{
			var manifest = CourseProxy.instance.CurrentCourse.Manifest;
			return GetAssetBundleForTag(manifest, tag);
		}


		public string GetAssetBundleForTag(ContentManifest manifest, string tag)
		{
			var refs = manifest.GetBundlesForIsland(id);
			// Returns the bundle of the first reference whose tag matches exactly, or null when
			// none matches.
			foreach (AssetBundleReference reference in refs )
			{
				if (reference.tag == tag)
				{
					return reference.assetBundle;
				}
			}

			return null;
		}

        /// <summary>
        /// Private serializable type pairing a guide with a recipe string.
        /// </summary>
        [Serializable]
        private class GuideRecipeAsset
        {
	        public CharacterGuide guide;
	        public string recipe;
        }
    }
}
