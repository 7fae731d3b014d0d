/*
 * Holds a pool of item ids. Original keeps the list given to the constructor, not a copy, while
 * Items is a working copy that Pick empties from the end, returning null once it is empty.
 * ResetPool refills Items from Original in random order.
 */
namespace TORLAVAN.RCF {
  using System.Collections.Generic;
  using UnityEngine;

  public class ItemSet {
    public readonly List<string> Items;
    public readonly IList<string> Original;

    public int CurrentCount { get { return Items.Count; } }
    public int OriginalCount { get { return Original.Count; } }

    public ItemSet(IList<string> items) {
      Original = items;
      Items = new List<string>(items);
    }

    public void ResetPool(string last) {
      Items.Clear();
      List<string> cItems = new List<string>(Original);
      while (cItems.Count > 0) {
        int idx = Random.Range(0, cItems.Count);
        // The first item placed is never the given last item unless it is the only one left; after
        // one placement, last is cleared.
        if (cItems[idx] != last || cItems.Count == 1) {
          Items.Add(cItems[idx]);
          cItems.RemoveAt(idx);
          last = null;
        }
      }
    }

    public bool IsEmpty() {
      return CurrentCount == 0;
    }

    public string Pick() {
      if (Items.Count > 0) {
        string pick = Items[Items.Count - 1];
        Items.RemoveAt(Items.Count - 1);
        return pick;
      }
      return null;
    }
  }
}
