/*
 * Loads every IslandAsset under the Resources folder Data/Islands/ into a lookup keyed by island
 * id and dispatches Loaded synchronously when done. Load clears the lookup first, so repeat loads
 * rebuild it, and GetIslandAsset returns null for an unknown id.
 */
using System.Collections.Generic;
using UnityEngine;

using TORLAVAN.Content;
using TORLAVAN.Model.Data.Content;

namespace TORLAVAN.Model {
    public class DataProxy : AbstractLoadableProxy {
        private Dictionary<string, IslandAsset> _lookupIslands;
        
        public static DataProxy instance { get { return GetOrCreateProxy<DataProxy>(); } }
        
        protected void Awake() {
            _lookupIslands = new Dictionary<string, IslandAsset>();
        }
        
        public void Reset() {
            _lookupIslands.Clear();
        }

        public override void Load() {
            base.Load();

            Reset();

            IslandAsset[] islands = Resources.LoadAll<IslandAsset>("Data/Islands/");
            Debug.Log(string.Format("Found {0} Islands", islands.Length));
            for(int i = 0; i < islands.Length; i++) {
                IslandAsset island = islands[i];
                // Dictionary.Add throws if two assets share an id, which stops Load before
                // DispatchLoaded.
                _lookupIslands.Add(island.id, island);
            }

            DispatchLoaded();
        }

        public IslandAsset GetIslandAsset(string id) {
            if(!_lookupIslands.ContainsKey(id)) {
                return null;
            }
            else {
                return _lookupIslands[id];
            }
        }

    }
}
