/*
 * Keeps a student's avatar item catalog, owned items and craft point balance. It loads the catalog
 * from Resources, then narrows it and marks ownership from two chained backend calls. Load starts
 * that chain for students and signals loaded at its end, while other users are signalled loaded at
 * once with empty lists. Craft points live in PlayerPrefs under a key built from the active user
 * and the current subscription, and changes made through UpdateCraftPoints give listeners the new
 * total and the delta. A purchase goes to the backend first, and only its Continue reply deducts
 * points locally, records ownership and saves owned items to disk per student and subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TORLAVAN.Content;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.RCF;
using UnityEngine;

namespace TORLAVAN.Model
{
	public class ItemProxy : AbstractLoadableProxy
	{
		#region Event Delegates
		/// <summary>
		/// Raised with the new total, the signed change (negative after a purchase) and whether the
		/// change came from a server value.
		/// </summary>
		public delegate void CraftPointsUpdatedHandler(int craftPoints, int changedAmount, bool retrievedFromServer);
		public event CraftPointsUpdatedHandler craftPointsUpdatedEvent = delegate { };

		public delegate void ItemPurchasedHandler(AvatarItemAsset item, int itemCost);
		public event ItemPurchasedHandler itemPurchasedEvent = delegate { };
		#endregion

		public static ItemProxy instance => GetOrCreateProxy<ItemProxy>();

		public UMAType CurrentUMAType { get; private set; }
		public UMAType CurrentGuideType { get; private set; } = UMAType.MeerKat;

		/// <summary>
		/// When set, LoadItems keeps the full Resources catalog and skips reading the avatar type,
		/// guide type and item data from the server reply.
		/// </summary>
		private bool ignoreServerItems = false;

		/// <summary>
		/// Non-blank avatar assets; after a server load, only those the server lists, in the
		/// server's order. Blank-tagged assets go to blankItems instead, so they never enter the
		/// catalog or get owned.
		/// </summary>
		private List<AvatarItemAsset> allItems = new List<AvatarItemAsset>();
		private List<AvatarItemAsset> ownedItems = new List<AvatarItemAsset>();
		private List<AvatarItemAsset> blankItems = new List<AvatarItemAsset>();

		private const string USES_EXTERNAL_ID_CRAFTPOINTS = "USES_EXTERNAL_ID_CRAFTPOINTS";
		/// <summary>
		/// Per-user flag stored as 1 or 0 and saved at once; once true, reading CraftPoints stops
		/// copying the old per-user balance into the subscription key.
		/// </summary>
		private bool usesExternalCraftPoints {
			get => PlayerPrefs.GetInt(UserProxy.instance.activeUserID + "_" + USES_EXTERNAL_ID_CRAFTPOINTS) == 1;
			set {
				PlayerPrefs.SetInt(UserProxy.instance.activeUserID + "_" + USES_EXTERNAL_ID_CRAFTPOINTS, value ? 1 : 0);
				PlayerPrefs.Save();
			}
		}

		public int CraftPoints
		{
			get
			{
				SubscriptionVO sub = SubscriptionProxy.instance.GetCurrentSubscription();
				// The migration copies the old per-user balance into the current subscription's
				// key and sets the flag, but only when a subscription exists; without one the
				// check repeats on every read. Because the flag is per user, only the subscription
				// current at that first read receives the old balance.
				if (!usesExternalCraftPoints)
					MigrateOldCraftPointsToNewLocation(sub);
				// The key joins the user ID, the subscription's ExternalId and "xc": user "u1"
				// with subscription "s2" gives "u1s2xc". With no subscription it becomes "u1xc",
				// the old per-user key. A missing key reads as 0.
				return PlayerPrefs.GetInt(UserProxy.instance.activeUserID + sub?.ExternalId + "xc", 0);
			}
			set
			{
				SubscriptionVO sub = SubscriptionProxy.instance.GetCurrentSubscription();
				Debug.Log(string.Format("CraftPoints Set: {0} with: {1}", sub?.ExternalId, value));
				PlayerPrefs.SetInt(UserProxy.instance.activeUserID + sub?.ExternalId + "xc", value);
				PlayerPrefs.Save();
			}
		}

		/// <summary>
		/// Reloads owned items from disk, then keeps the larger balance, so a server value never
		/// lowers the local one: local 40 and server 25 keep 40 and raise no event; local 10 and
		/// server 25 set 25 and report +15 as from the server.
		/// </summary>
		public void CraftPointsFromServer(int serverPoints)
		{
			LoadLocalData();
			UpdateCraftPoints(Mathf.Max(CraftPoints, serverPoints), true);
		}

		public override void Load()
		{
			base.Load();
			if (UserProxy.instance.IsStudent)
			{
				LoadItems();
			} else
			{
				DispatchLoaded();
			}
		}

		/// <summary>
		/// After this the getters return null, and the lookups and purchase paths need the lists
		/// loaded again before use.
		/// </summary>
		public void Unload()
		{
			allItems = null;
			ownedItems = null;
			blankItems = null;
		}

		/// <summary>
		/// Returns the live list, not a copy, so callers that modify it change this proxy's state.
		/// </summary>
		public List<AvatarItemAsset> GetAllItems()
		{
			return allItems;
		}

		public List<AvatarItemAsset> GetAllOwnedItems()
		{
			return ownedItems;
		}

		public List<AvatarItemAsset> GetItemsByTag(AvatarItemAsset.ItemTag tag)
		{
			return GetItemsByTag(allItems, tag);
		}

		public List<AvatarItemAsset> GetOwnedItemsByTag(AvatarItemAsset.ItemTag tag)
		{
			return GetItemsByTag(ownedItems, tag);
		}
		public List<AvatarItemAsset> GetBlankItemsByTag(AvatarItemAsset.ItemTag tag)
		{
			return GetItemsByTag(blankItems, tag);
		}

		public bool IsItemOwned(AvatarItemAsset item)
		{
			return ownedItems.Contains(item);
		}

		/// <summary>
		/// ItemCostHelper receives the whole catalog along with the item to work out the price.
		/// </summary>
		public int GetItemCost(AvatarItemAsset item)
		{
			return ItemCostHelper.CalculatePrice(item, allItems);
		}

		/// <summary>
		/// Purchasable means not owned and cost not above the balance: cost 50 with 50 points
		/// passes, with 49 it fails.
		/// </summary>
		public bool CanItemBePurchased(AvatarItemAsset item)
		{
			if (IsItemOwned(item))
				return false;

			if (GetItemCost(item) > CraftPoints)
				return false;

			return true;
		}

		/// <summary>
		/// Only students can buy. An already owned item or a missing subscription returns without
		/// calling the callback, as does any backend reply other than Continue or Cancel.
		/// </summary>
		public void PurchaseItem(AvatarItemAsset item, Action<bool> callback = null)
		{

			if (UserProxy.instance.IsStudent)
			{
				if (ownedItems.Contains(item)) return;

				SubscriptionVO sub = SubscriptionProxy.instance.CurrentSubscription;

				if (sub == null) return;

				string itemID = item.id;
				AceProxy.instance.PurchaseItem(itemID, sub.ExternalId, sub.IsHybrid, (frontEndAction, response, data) => {
					if (frontEndAction == BackendProxy.FrontEndAction.Continue)
					{
						// The callback runs before the points are deducted and the item recorded,
						// so it still sees the old balance and ownership.
						callback?.Invoke(true);

						int deductAmount = GetItemCost(item);
						SubstractCraftPoints(deductAmount); // Because the server does it already

						ownedItems.Add(item);
						StudentProxy.instance.SavePlayerData(true);
						SaveLocalData();
						itemPurchasedEvent(item, deductAmount);

					} else if (frontEndAction == BackendProxy.FrontEndAction.Cancel)
					{
						callback?.Invoke(false);
					}
				});
			} else
			{
				Debug.LogError("Spending crafting points is not supported for teachers");
			}
		}

		/// <summary>
		/// Returns the points added, whereas the int overload returns the new total.
		/// </summary>
		public int AwardCraftPoints(ProgressDelta progressChanges)
		{
			int addAmount = ItemCostHelper.GetCraftPoints(progressChanges);
			AddCraftPoints(addAmount);
			return addAmount;
		}

		public int AwardCraftPoints(int pointsToAdd)
		{
			AddCraftPoints(pointsToAdd);
			return CraftPoints;
		}

		void SubstractCraftPoints(int amount, bool receivedFromServer = false)
		{
			UpdateCraftPoints(CraftPoints - amount, receivedFromServer);
		}

		void AddCraftPoints(int amount, bool receivedFromServer = false)
		{
			UpdateCraftPoints(CraftPoints + amount, receivedFromServer);
		}

		/// <summary>
		/// Only a real change writes PlayerPrefs and raises the event: 30 to 45 reports 45 and +15,
		/// 30 to 30 does nothing. Reading CraftPoints here can run the migration first.
		/// </summary>
		void UpdateCraftPoints(int newCraftPoints, bool receivedFromServer = false)
		{
			int lastCraftPoints = CraftPoints;
			if (newCraftPoints != lastCraftPoints)
			{
				CraftPoints = newCraftPoints;
				craftPointsUpdatedEvent(newCraftPoints, newCraftPoints - lastCraftPoints, receivedFromServer);
			}
		}

		private void MigrateOldCraftPointsToNewLocation(SubscriptionVO subscription)
		{
			Debug.Log("Migrate");
			var userCraftPoints = PlayerPrefs.GetInt(UserProxy.instance.activeUserID + "xc", 0);
			if (subscription != null)
			{
				Debug.Log("Migrate old craftpoints to new subscription: '" + subscription.ExternalId + "' location.");
				CraftPoints = userCraftPoints;
				usesExternalCraftPoints = true;
			}
		}

		/// <summary>
		/// Both disk methods do nothing without a subscription; the data is keyed by student ID and
		/// subscription ExternalId, and loading works against ownedItems and allItems.
		/// </summary>
		void LoadLocalData()
		{
			SubscriptionVO sub = SubscriptionProxy.instance.GetCurrentSubscription();
			string studentID = StudentProxy.instance.CurrentStudent.id;
			if (sub != null)
				ItemCostHelper.LoadFromDisk(studentID, sub.ExternalId, ownedItems, allItems);
		}

		void SaveLocalData()
		{
			SubscriptionVO sub = SubscriptionProxy.instance.GetCurrentSubscription();
			string studentID = StudentProxy.instance.CurrentStudent.id;
			if (sub != null)
				ItemCostHelper.SaveToDisk(studentID, sub.ExternalId, ownedItems);
		}

		/// <summary>
		/// Returns a new list in source order. A failing Contains check, such as on null Tags, is
		/// rethrown with a message saying whether the tags were null.
		/// </summary>
		static List<AvatarItemAsset> GetItemsByTag(List<AvatarItemAsset> source, AvatarItemAsset.ItemTag tag)
		{
			List<AvatarItemAsset> out_items = new List<AvatarItemAsset>();
			for (int i = 0; i < source.Count; i++)
			{

				var thisItemTags = source[i].Tags;
				try
				{
					if (thisItemTags.Contains(tag))
						out_items.Add(source[i]);
				}
				catch (Exception e)
				{
					throw new Exception("tags = null: " + (thisItemTags == null) + "'" + tag + "' is null! " + e);
				}
			}
			return out_items;
		}

		/// <summary>
		/// Requests the catalog for the current subscription, then, inside that reply, the
		/// purchased items. DispatchLoaded fires only after both succeed, and a failure at either
		/// step dispatches a load failure instead.
		/// </summary>
		void LoadItems()
		{
			var subscription = SubscriptionProxy.instance.GetCurrentSubscription();
			AceProxy.instance.GetItemsForContentId(subscription.ExternalId, subscription.IsHybrid, (desiredAction, response, data) => {
				Debug.Log("[ItemProxy]" + data);
				if (desiredAction == BackendProxy.FrontEndAction.Continue && data != null)
				{
					// Fills allItems and blankItems from Resources before the server list is
					// matched against them.
					LoadItemAssets();

					if (!ignoreServerItems)
					{
						// load UMA type: "avatarType"
						JToken avatarTypeToken = data.SelectToken("avatarType");
						string avatarTypeString = avatarTypeToken != null ? avatarTypeToken.ToString() : "";
						// The current type is passed as the fallback, and a missing token is
						// passed as an empty string.
						CurrentUMAType = EnumExtentions.TryParseToEnum(avatarTypeString, CurrentUMAType);

						// load GUIDE type: "guideType"
						JToken guideTypeToken = data.SelectToken("guideType");
						string guideTypeString = guideTypeToken != null ? guideTypeToken.ToString() : "";
						CurrentGuideType = EnumExtentions.TryParseToEnum(guideTypeString, CurrentGuideType);

						// load items
						List<JToken> serverItems = data.SelectTokens("items[*]").ToList();
						List<AvatarItemAsset> newItems = new List<AvatarItemAsset>();
						foreach (JToken serverItem in serverItems)
						{
							string msgId = serverItem.SelectToken("id").ToString();
							// Ids match ignoring case. Server items with a local asset take the
							// server's name and cost tier and are kept; ids matching only a blank
							// asset are skipped quietly, and the rest are logged.
							AvatarItemAsset localItem = allItems.FirstOrDefault(x => IsSameId(x.id, msgId));
							if (localItem != null)
							{
								localItem._itemName = serverItem.SelectToken("name").ToString();
								// The tier text is lowercased and must name an ItemTier member, or
								// Enum.Parse throws inside this callback; the field is
								// "customData" on one platform and "custom-data" on others.
								localItem.costFactor = (AvatarItemAsset.ItemTier)System.Enum.Parse(typeof(AvatarItemAsset.ItemTier), serverItem.SelectToken(EndpointProxy.IsSolrarelPlatformUser ? "customData" : "custom-data").ToString().ToLower());
								newItems.Add(localItem);
							} else if (blankItems.FirstOrDefault(x => IsSameId(x.id, msgId)) == null)
							{
								Debug.LogError("Could not find avatarAssetItem with id " + msgId);
							}
						}
						// The catalog is replaced, so local assets the server does not list drop
						// out of allItems.
						allItems = newItems;

					}

					AceProxy.instance.GetPurchasedItems(subscription.ExternalId, subscription.IsHybrid, (desiredAction2, response2, data2) =>
					{
						if (desiredAction2 == BackendProxy.FrontEndAction.Continue && data2 != null)
						{
							// Ownership is rebuilt from the server list and free items are added.
							// The result is written to disk and then read back through
							// LoadLocalData before loading is reported.
							ParseItemsData(data2.SelectTokens("purchased[*]").ToList());
							OwnAllFreeItems();
							SaveLocalData();
							LoadLocalData();
							DispatchLoaded();
						} else
						{
							DispatchFailedToLoad("Could not get player-owned avatar-items", true);
						}
					});
				} else
				{
					DispatchFailedToLoad("Could not all avatar-items", true);
				}
			});
		}

		/// <summary>
		/// Students only: sorts every asset under Data/Items/Avatar/ into blankItems or allItems by
		/// the Blank tag, appending to what the lists already hold.
		/// </summary>
		void LoadItemAssets()
		{
			if (UserProxy.instance.IsStudent)
			{
				AvatarItemAsset[] loadAssets = Resources.LoadAll<AvatarItemAsset>("Data/Items/Avatar/");
				for (int i = 0; i < loadAssets.Length; i++)
				{
					if (loadAssets[i].HasTag(AvatarItemAsset.ItemTag.Blank))
					{
						blankItems.Add(loadAssets[i]);
					} else
					{
						allItems.Add(loadAssets[i]);
					}
				}
			} else
			{
                Debug.LogError("Loading items is not supported for teachers");
            }
        }

		void LoadItemAssetsForLevel3n4()
		{
			allItems = new List<AvatarItemAsset>();
			// Clearing in case of reload on error
			allItems.Clear();

			if (UserProxy.instance.IsStudent)
			{
				AvatarItemAsset[] loadAssets = Resources.LoadAll<AvatarItemAsset>("Data/Items/Avatar/");
				
				for (int i = 0; i < loadAssets.Length; i++)
				{
					Debug.Log(loadAssets[i].name + " item Name " + loadAssets[i]._itemName);
					if (loadAssets[i].umaType == UMAType.YoungAdultLevel3n4 || loadAssets[i].umaType == UMAType.None)
					{
						if (!loadAssets[i].HasTag(AvatarItemAsset.ItemTag.Blank))
						{
							allItems.Add(loadAssets[i]);
						}
					}
				}
			}
            else
            {
                Debug.LogError("Loading items is not supported for teachers");
            }
        }

		void LoadItemAssetsForLevel5n6()
		{
			allItems = new List<AvatarItemAsset>();
			// Clearing in case of reload on error
			allItems.Clear();

			if (UserProxy.instance.IsStudent)
			{
				AvatarItemAsset[] loadAssets = Resources.LoadAll<AvatarItemAsset>("Data/Items/Avatar/");

				for (int i = 0; i < loadAssets.Length; i++)
				{
					Debug.Log(loadAssets[i].name + " item Name " + loadAssets[i]._itemName);
					if (loadAssets[i].umaType == UMAType.YoungAdultLevel5n6 || loadAssets[i].umaType == UMAType.None)
					{
						if (!loadAssets[i].HasTag(AvatarItemAsset.ItemTag.Blank))
						{
							allItems.Add(loadAssets[i]);
						}
					}
				}
			}
            else
            {
                Debug.LogError("Loading items is not supported for teachers");
            }
        }

		/// <summary>
		/// Clears ownership, then owns each catalog item whose id matches a purchased entry
		/// ignoring case; entries with no catalog item are dropped.
		/// </summary>
		void ParseItemsData(List<JToken> items)
		{
			ownedItems.Clear();

			for (int i = 0; i < items.Count; i++)
			{
				string itemName = items[i].ToString();
				foreach (AvatarItemAsset allItem in allItems)
				{
					if (IsSameId(allItem.id, itemName))
						TryOwn(allItem);
				}
			}
		}

		/// <summary>
		/// Keeps ownedItems free of duplicates.
		/// </summary>
		void TryOwn(AvatarItemAsset itemAsset)
		{
			if (!ownedItems.Contains(itemAsset))
				ownedItems.Add(itemAsset);
		}

		void OwnAllFreeItems()
		{
			foreach (AvatarItemAsset item in allItems)
			{
				// Items whose cost factor equals the free tier are owned without being bought.
				if (item.CostFactor == (int)AvatarItemAsset.ItemTier.free) TryOwn(item);
			}
		}

        /// <summary>
        /// Exact match first, then an upper-case comparison, so "hat_01" and "HAT_01" count as the
        /// same id.
        /// </summary>
        bool IsSameId(string id1, string id2)
        {
            return id1 == id2 || id1.ToUpper() == id2.ToUpper();
        }

        bool IsSameId(string id1, string id2, string skipId)
        {
            return id1 == id2 && id2 != skipId || id1.ToUpper() == id2.ToUpper() && id2.ToUpper() != skipId.ToUpper();
        }
    }
}
