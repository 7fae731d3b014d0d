/*
 * Names an island and its asset bundle references. The params constructor accepts any number of
 * references, and AssetBundles returns the same stored array rather than a copy.
 */
using TORLAVAN.RCF;
using TORLAVAN.Content;

namespace TORLAVAN.Model.Data.Content
{
    public sealed class IslandBundleVO
    {
        #region Public Variables
        public readonly string id;
        public readonly string name;

        public readonly AssetBundleReference[] assetBundles;
        public AssetBundleReference[] AssetBundles { get { return assetBundles; } }

        #endregion

        #region Constructor

        public IslandBundleVO(string id, string name, params AssetBundleReference[] assetBundles)
        {
            this.id = id;
            this.name = name;
            this.assetBundles = assetBundles;
        }
        #endregion
    }
}
