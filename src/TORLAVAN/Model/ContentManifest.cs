/*
 * Builds an island lookup from a JSON content manifest and answers queries about it. The
 * constructor parses the whole manifest once: each entry of the islands array becomes an
 * IslandBundleVO keyed by its id. Each island holds one AssetBundleReference per entry of its
 * assetBundles array. The island's display name comes from the path of its bundle tagged "scene".
 * After construction the lookup is only read, by the bundle query, the name list and the
 * AllIslands enumeration.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Newtonsoft.Json.Linq;

using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Content;

namespace TORLAVAN.Model {
    public class ContentManifest {
        /// <summary>
        /// Keyed by island id; a later manifest entry with the same id replaces an earlier one,
        /// since entries are stored by indexer assignment.
        /// </summary>
        private Dictionary<string, IslandBundleVO> _lookupIslands = new Dictionary<string, IslandBundleVO>();

        public IEnumerable<IslandBundleVO> AllIslands {
            get { foreach(KeyValuePair<string, IslandBundleVO> bundle in _lookupIslands) { yield return bundle.Value; } }
        }

        public ContentManifest(JObject manifest) {
            ParseContentManifest(manifest);
        }
        
        /// <summary>
        /// An unknown id logs a warning and returns an empty array rather than null, so callers can
        /// loop over the result directly.
        /// </summary>
        public AssetBundleReference[] GetBundlesForIsland(string islandID) {
            if(!_lookupIslands.ContainsKey(islandID)) {
                Debug.LogWarning(string.Format("Could not find bundle information for island '{0}'!", islandID));
                return new AssetBundleReference[]{};
            }
            else {
                return _lookupIslands[islandID].AssetBundles;
            }
        }

        public string[] GetAllIslandNames() {
            string[] islandNames = new string[_lookupIslands.Count];
            int i = 0;
            foreach(KeyValuePair<string, IslandBundleVO> bundle in _lookupIslands) {
                islandNames[i] = bundle.Value.name;
                i++;
            }

            return islandNames;
        }
    
        private void ParseContentManifest(JObject data) {
            List<JToken> islands = data.SelectTokens("$.islands[*]").ToList();
            for(int i = 0; i < islands.Count; i++) {
                string id = islands[i].SelectToken("$.id").ToString();

                List<JToken> bundles = islands[i].SelectTokens("$.assetBundles[*]").ToList();
                AssetBundleReference[] assetReferences = new AssetBundleReference[bundles.Count];

                // Kept when no bundle of the island has the "scene" tag; if several do, the name
                // from the last one wins.
                string islandName = "island_name";

                for(int j = 0; j < bundles.Count; j++) {
                    string path = bundles[j].SelectToken("$.path").ToString();
                    string tag = bundles[j].SelectToken("$.tag").ToString();

                    if(tag == "scene") {
                        islandName = GetNameFromPath(path);
                    }

                    assetReferences[j] = new AssetBundleReference(tag, path, true);
                }

                _lookupIslands[id] = new IslandBundleVO(id, islandName, assetReferences);
            }
        }
        
        /// <summary>
        /// Takes the last path segment and then its text after the final underscore, e.g.
        /// "islands/forest/scene_forest" gives "forest"; a segment with no underscore is returned
        /// whole.
        /// </summary>
        private static string GetNameFromPath(string path) {
            string[] parts = path.Split('/');
            string[] name = parts[parts.Length-1].Split('_');
            return name[name.Length-1];
        }
    }
}
