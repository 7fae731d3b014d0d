/*
 * Shows the avatar items for the tag picked by a toggle as a paged grid of panes, and lets the
 * student equip, unequip or buy them. Initialize must run first: it stores the editor whose
 * WorkingRecipe decides each pane's status, and it builds the pagination that Update drives every
 * frame. OnEnable wires the toggles, and a toggle that is on loads its assets through
 * OnToggleToggled into PopulateAssetPane. Clicks go through HandleItemPressed to EquipItem,
 * UnequipItem or a popup. EquipItem raises ItemAddedEvent and then refreshes every pane's status.
 * The popups preview the item on the avatar at once, and restore the slot's previous item if the
 * purchase is cancelled or fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TORLAVAN.Model;
using TORLAVAN.UMA;
using TORLAVAN.Content;
using TORLAVAN.Model.Data;
using UMA;
using UnityEngine.Rendering;
using System.Linq;

namespace TORLAVAN.Student.View.Components
{
    public class AvatarItemPanel : MonoBehaviour
    {
        
        /// <summary>
        /// Starts with an empty handler, so Invoke in EquipItem works even when nothing has
        /// subscribed.
        /// </summary>
        public event Action<UMACharacterItem> ItemAddedEvent = (a) => { };

        private const int TILES_PER_PAGE_DEFAULT = 6;
        private const int TILES_PER_PAGE_MONSTER = 3;

        /// <summary>
        /// Uses the same test as the ScrollRectController property, so the monster page size of 3
        /// matches the monster scroll layout. Without a monster prefab, the default layout is used
        /// with 6 tiles per page.
        /// </summary>
        private int TILES_PER_PAGE
        {
            get
            {
                return ItemProxy.instance.CurrentUMAType == UMAType.Monster && monsterScrollRectPrefab != null ? TILES_PER_PAGE_MONSTER : TILES_PER_PAGE_DEFAULT;
            }
        }

        [Header("Prefabs")]
        [SerializeField]
        private ScrollRectController scrollRectPrefab;
        [SerializeField]
        private ScrollRectController monsterScrollRectPrefab;
        [SerializeField]
        private AvatarItemPane itemPanePrefab;
        [SerializeField]
        private PaginationControls paginationPrefab;
        [SerializeField]
        private GameObject confirmPopupPrefab;
        [SerializeField]
        private GameObject notEnoughPopupPrefab;
        [SerializeField]
        private GameObject notOnlinePopupPrefab;

        [Header("Components")]
        [SerializeField]
        private RectTransform scrollRectContainer; 
        [SerializeField]
        private RectTransform paginationRoot;
        [SerializeField]
        private RectTransform popupRoot;

        /// <summary>
        /// Pairs a UI toggle with the item tag it shows, set up in the inspector.
        /// </summary>
        [Serializable]
        public struct Toggle2Tag
        {
            [SerializeField]
            private Toggle toggle;

            [SerializeField]
            private AvatarItemAsset.ItemTag tag;

            public Toggle Toggle{ get { return toggle; } }

            public AvatarItemAsset.ItemTag Tag { get { return tag; } }
        }
        [SerializeField]
        private List<Toggle2Tag> toggle2Tags = new List<Toggle2Tag>();

        /// <summary>
        /// Used instead of toggle2Tags only for the Monster type. Each toggle's 1-based position in
        /// this list also filters items by name suffix.
        /// </summary>
        [SerializeField]
        private List<Toggle2Tag> monsterToggle2Tags = new List<Toggle2Tag>();

        private PaginationController paginationHandler;

        /// <summary>
        /// Remembers the last tag loaded, so switching a standard toggle back on for the same tag
        /// does not rebuild the grid. Monster toggles always rebuild.
        /// </summary>
        private AvatarItemAsset.ItemTag lastTag = AvatarItemAsset.ItemTag.Blank;

        /// <summary>
        /// Holds the assets from the last tag load, after the optional suffix filter.
        /// </summary>
        private List<AvatarItemAsset> currentAssets = new List<AvatarItemAsset>();

        /// <summary>
        /// Holds the real item panes in grid order. Dummy padding panes are not added, so status
        /// refreshes and lookups skip them.
        /// </summary>
        private List<AvatarItemPane> currentPanes = new List<AvatarItemPane>();

        private IAvatarEditor AvatarEditor { get; set; }
        public UMACharacterRecipe testWorkingRecipe;
        /// <summary>
        /// Reads the editor's recipe on every access and mirrors it into the public
        /// testWorkingRecipe field. It is null until Initialize sets an editor, which makes
        /// OnToggleToggled ignore toggles.
        /// </summary>
        private UMACharacterRecipe WorkingRecipe
        {
             get
            {
                testWorkingRecipe = AvatarEditor != null ? AvatarEditor.WorkingRecipe : null;
                return testWorkingRecipe;

            }
        }
        private ScrollRectController scrollRectController;
        /// <summary>
        /// Creates the scroll view lazily, on first access, under scrollRectContainer, and then
        /// reuses that instance. The prefab (monster or default) is chosen only at that moment.
        /// </summary>
        private ScrollRectController ScrollRectController
        {
            get
            {
                
                if (scrollRectController == null)
                {
                    if (ItemProxy.instance.CurrentUMAType == UMAType.Monster && monsterScrollRectPrefab != null)
                    {
                        scrollRectController = Instantiate(monsterScrollRectPrefab.gameObject, scrollRectContainer).GetComponent<ScrollRectController>();
                    }
                    else
                    {
                        scrollRectController = Instantiate(scrollRectPrefab.gameObject, scrollRectContainer).GetComponent<ScrollRectController>();
                    }
                }
                return scrollRectController;
            }
        }

        /// <summary>
        /// The order matters: the editor is stored before anything reads WorkingRecipe. Reading
        /// ScrollRectController here creates the scroll view so the pagination can bind to its
        /// ScrollRect. Update calls paginationHandler every frame, so that handler must exist
        /// before the first Update.
        /// </summary>
        public void Initialize(IAvatarEditor avatarEditor)
        {
            AvatarEditor = avatarEditor;
            AvatarEditor.AvatarUpdatedEvent += HandleAvatarUpdatedEvent;

            var controls = Instantiate(paginationPrefab.gameObject, paginationRoot).GetComponent<PaginationControls>();
            paginationHandler = new PaginationController(ScrollRectController.ScrollRect, controls);
        }

        private void OnDestroy()
        {
            AvatarEditor.AvatarUpdatedEvent -= HandleAvatarUpdatedEvent;
        }

        void OnEnable()
        {
            
            // Removing before adding keeps the handler from being subscribed twice when the panel
            // is disabled and enabled again.
            ItemProxy.instance.itemPurchasedEvent -= HandleItemPurchasedEvent;
            ItemProxy.instance.itemPurchasedEvent += HandleItemPurchasedEvent;

            // Standard toggles are used for the three listed types, or whenever no monster toggles
            // are configured. Monster toggles are used only for the Monster type. Any other type
            // with monster toggles configured gets no toggle wiring.
            if (ItemProxy.instance.CurrentUMAType == UMAType.AdultLevel1n2 || ItemProxy.instance.CurrentUMAType == UMAType.YoungAdultLevel3n4 || ItemProxy.instance.CurrentUMAType == UMAType.YoungAdultLevel5n6 || monsterToggle2Tags.Count == 0)
            {
                for (int a = 0; a < toggle2Tags.Count; a++)
                {
                    // Copying the entry into a local inside the loop gives each lambda its own
                    // toggle and tag. Capturing the loop counter would make every lambda see its
                    // final value.
                    var t2go = toggle2Tags[a];
                    t2go.Toggle.onValueChanged.AddListener((isOn) => { OnToggleToggled(t2go.Tag, isOn); });
                    // Runs the handler once with the toggle's current state, so a toggle that is
                    // already on fills the grid without a click.
                    OnToggleToggled(t2go.Tag, t2go.Toggle.isOn);
                }
            }
            else if (ItemProxy.instance.CurrentUMAType == UMAType.Monster)
            {
                for (int a = 0; a < monsterToggle2Tags.Count; a++)
                {
                    var t2go = monsterToggle2Tags[a];
                    // The index passed is the 1-based list position. For example, the third
                    // monster toggle passes 3, which keeps only items whose names end in "_3".
                    t2go.Toggle.onValueChanged.AddListener((isOn) => { OnToggleToggled((monsterToggle2Tags.IndexOf(t2go) + 1), t2go.Tag, isOn); });
                    OnToggleToggled((monsterToggle2Tags.IndexOf(t2go) + 1), t2go.Tag, t2go.Toggle.isOn);
                }
            }


                // Re-evaluates the panes left over from an earlier enable against the current
                // recipe.
                ResetItemPanes();
            ScrollRectController.FadeIn();
        }

        void OnDisable()
        {
            ItemProxy.instance.itemPurchasedEvent -= HandleItemPurchasedEvent;

            if (ItemProxy.instance.CurrentUMAType == UMAType.AdultLevel1n2 || monsterToggle2Tags.Count == 0)
            {
                for (int a = 0; a < toggle2Tags.Count; a++)
                {
                    var t2go = toggle2Tags[a];
                    t2go.Toggle.onValueChanged.RemoveListener((isOn) => { OnToggleToggled(t2go.Tag, isOn); });
                }
            }
            else if (ItemProxy.instance.CurrentUMAType == UMAType.Monster)
            {
                for (int a = 0; a < monsterToggle2Tags.Count; a++)
                {
                    var t2go = monsterToggle2Tags[a];
                    t2go.Toggle.onValueChanged.RemoveListener((isOn) => { OnToggleToggled((monsterToggle2Tags.IndexOf(t2go) + 1), t2go.Tag, isOn); });
                }
            }


        }

        private void Update()
        {
            paginationHandler.Update();
        }

        /// <summary>
        /// Standard toggles pass -1 as the index, which means "no suffix filter".
        /// </summary>
        private void OnToggleToggled(AvatarItemAsset.ItemTag tag, bool isOn)
        {
            OnToggleToggled(-1, tag, isOn);
        }

        /// <summary>
        /// Off events and calls without a recipe do nothing. A standard toggle reloads only when
        /// its tag differs from lastTag. Any monster index forces a reload, because monster toggles
        /// can share a tag and differ only by suffix.
        /// </summary>
        private void OnToggleToggled(int toggleIndex, AvatarItemAsset.ItemTag tag, bool isOn)
        {
            if (isOn && WorkingRecipe != null)
            {
                if (lastTag != tag || toggleIndex != -1)
                {
                    
                    lastTag = tag;

                    currentAssets.Clear();
                    currentAssets = ItemProxy.instance.GetItemsByTag(tag);

                    if (toggleIndex != -1)
                    {
                        currentAssets = currentAssets.Where(x => x._itemName.EndsWith("_" + toggleIndex.ToString())).ToList();
                    }

                    PopulateAssetPane(currentAssets);
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid. The old children are destroyed, one pane per asset is created with
        /// its loaded item, sprite, cost and status, and then pagination is set to open on the page
        /// holding the equipped item.
        /// </summary>
        private void PopulateAssetPane(List<AvatarItemAsset> assets)
        {
            currentPanes.Clear();

            // Unity's Destroy takes effect at the end of the frame, so the old children are still
            // present while the new panes are added.
            foreach (Transform child in ScrollRectController.ContentRect)
                Destroy(child.gameObject);

            ScrollRectController.FadeIn();

            int focusPage = 0;

            for (int a = 0; a < assets.Count; a++)
            {
                var i = assets[a];

                var itemPane = Instantiate(itemPanePrefab, ScrollRectController.ContentRect, false);
                currentPanes.Add(itemPane);
                print("path: " + i.UmaItem.resourcePath);

                var characterItem = Resources.Load<UMACharacterItem>(i.UmaItem.resourcePath);
                var itemSprite = Resources.Load<Sprite>(i.SpritePreview.resourcePath);
                int itemCost = ItemProxy.instance.GetItemCost(i);
                var ownStatus = DetermineItemOwnStatus(WorkingRecipe, i, characterItem);

                itemPane.Setup(i, characterItem, itemSprite, itemCost, ownStatus);

                // itemPane is declared inside the loop body, so each click handler is bound to its
                // own pane.
                itemPane.button.onClick.AddListener(() =>
                {
                    HandleItemPressed(itemPane);
                });

                // If several panes are equipped, the last one wins. For example, with 6 tiles per
                // page an equipped item at index 8 gives focus page 8/6 floored, which is 1.
                if (ownStatus == ItemOwnStatus.Equipped)
                {
                    focusPage = Mathf.FloorToInt((float)a / TILES_PER_PAGE);
                }
            }

            // For example, 14 panes at 6 per page gives ceil(14/6) = 3 pages.
            int pages = Mathf.CeilToInt((float)currentPanes.Count / TILES_PER_PAGE);

            // Only multi-page grids are padded. With 14 panes the remainder is 2, so 4 dummy panes
            // are added and the last page fills to 6 tiles, 18 in all, which keeps page boundaries
            // aligned.
            if (pages > 1)
            {
                var remainder = currentPanes.Count % TILES_PER_PAGE;
                if (remainder > 0)
                {
                    for (int a = 0; a < TILES_PER_PAGE - remainder; a++)
                    {
                        var itemPane = Instantiate(itemPanePrefab, ScrollRectController.ContentRect, false);
                        itemPane.MakeDummy();
                    }
                }
            
            }

            UpdatePagination(pages, focusPage);

            var gridComp = ScrollRectController.ContentRect.GetComponent<GridLayoutGroup>();
            if(gridComp != null)
            {
                // Counts only real panes: the constraint is 1 for up to three items and 2
                // otherwise.
                gridComp.constraintCount = currentPanes.Count <= 3 ? 1 : 2; 
            }
        }

        private void UpdatePagination(int totalPages, int focusPage = 0)
        {
            paginationHandler.SetTotalPages(totalPages);
            // Applies the page count first, then jumps to the focus page.
            paginationHandler.SetPage(focusPage, true);
        }

        /// <summary>
        /// Recomputes each pane's status against the current recipe without rebuilding the grid. It
        /// is called after every equip, avatar update and purchase.
        /// </summary>
        private void ResetItemPanes()
        {
            for (int a = 0; a < currentPanes.Count; a++)
            {
                var panel = currentPanes[a];

                var ownStatus = DetermineItemOwnStatus(WorkingRecipe, panel.ItemAsset, panel.CharacterItem);
                Debug.Log(ownStatus);
                panel.RefreshStatus(ownStatus);
            }
        }

        /// <summary>
        /// The checks are ordered. An equipped item is unequipped. An owned item is equipped and
        /// logged. An unowned item shows the offline popup when there is no connection, otherwise
        /// the confirm popup if it can be bought, otherwise the not-enough popup.
        /// </summary>
        private void HandleItemPressed(AvatarItemPane itemPane)
        {
            if (itemPane.IsItemEquipped)
            {
                UnequipItem(itemPane.ItemAsset);
            }
            else if (itemPane.IsItemOwned)
            {
                Analytics.AnalyticsTrackerProxy.instance.SendAvatarItemChanged(itemPane.CharacterItem.category, itemPane.ItemAsset._itemName, false);

                EquipItem(itemPane.CharacterItem);
            }
            else
            {
                if (!BackendProxy.instance.IsOnline)
                {
                    HandleNotOnlinePurchase(itemPane.ItemAsset);
                }
                else
                {
                    if (itemPane.CanItemBeBought)
                    {
                        HandleItemPurchase(itemPane.ItemAsset);
                    }
                    else
                    {
                        HandleItemCannotPurchase(itemPane.ItemAsset);
                    }
                }
                
            }
        }

        private void HandleItemPurchase(AvatarItemAsset itemAsset)
        {
            HandlePopup(confirmPopupPrefab, itemAsset);


        }

        private void HandleItemCannotPurchase(AvatarItemAsset itemAsset)
        {

            HandlePopup(notEnoughPopupPrefab, itemAsset);
        }
		
		private void HandleNotOnlinePurchase(AvatarItemAsset itemAsset)
        {
			HandlePopup(notOnlinePopupPrefab, itemAsset);
		}

        /// <summary>
        /// Every popup first equips the prospective item as a preview and keeps what the slot held
        /// before. A true result checks connectivity and then purchases. A false result restores
        /// the previous item, or equips a blank when the slot was empty.
        /// </summary>
        private void HandlePopup(GameObject popupPrefab, AvatarItemAsset itemAsset)
        {
            var prospectiveItem = Resources.Load<UMACharacterItem>(itemAsset.UmaItem.resourcePath);
            var currentlyEquippedItem = GetCurrentItemAndShowPreviewItem(prospectiveItem);

            var popupInstance = (IAvatarPopup)Instantiate(popupPrefab, popupRoot).GetComponent(typeof(IAvatarPopup));

            Sprite itemSprite = Resources.Load<Sprite>(itemAsset.SpritePreview.resourcePath);
            int itemCost = ItemProxy.instance.GetItemCost(itemAsset);

            popupInstance.Setup(itemAsset, itemSprite, itemCost);

            // Built at most once by the ??= pattern below, so a repeated true result reuses the
            // same purchase callback.
            Action<bool> purchaseAttempt = null;

            // This handler hides the popup and sends analytics straight after starting the health
            // check, without waiting for its response.
            popupInstance.PopupResultEvent += (result) =>
            {
                if (result)
                {
                    // A loader overlay is opened before the asynchronous health check, and the
                    // response callback closes it on both branches.
                    ViewAvatarEditor view = UnityEngine.Object.FindFirstObjectByType<ViewAvatarEditor>();
                    view.OpenOverlay<TORLAVAN.View.OverlayLoaderView>();
                    Api.Web.HealthCheck.Call(new Api.Web.HealthCheckClient(), (CI.HttpClient.HttpResponseMessage<string> response) =>
                    {
                        // The health-check result overwrites the stored online flag before the
                        // purchase is decided.
                        BackendProxy.instance.SetOnline(response.IsSuccessStatusCode);

                        Debug.Log("online : " + response.IsSuccessStatusCode);

                        if (response.IsSuccessStatusCode)
                        {
                            ItemProxy.instance.PurchaseItem(itemAsset, purchaseAttempt ?? (purchaseAttempt = (success) =>
                            {
                                if (success)
                                {
                                    // On success, the previewed item is equipped again so it stays
                                    // on the avatar.
                                    EquipItem(prospectiveItem);
                                }
                                else
                                {
                                    if (currentlyEquippedItem != null)
                                    {
                                        EquipItem(currentlyEquippedItem);
                                    }
                                    else
                                    {
                                        UnequipItem(itemAsset);
                                    }
                                }
                            }));
                        }
                        else
                        {
                            if (currentlyEquippedItem != null)
                            {
                                EquipItem(currentlyEquippedItem);
                            }
                            else
                            {
                                UnequipItem(itemAsset);
                            }
                            // Restores the slot first, then opens the offline popup. That popup
                            // runs HandlePopup again and previews the item once more.
                            HandleNotOnlinePurchase(itemAsset);
                        }
                        view.CloseOverlay<TORLAVAN.View.OverlayLoaderView>();

                    });


                }
                else
                {
                    if (currentlyEquippedItem != null)
                    {
                        EquipItem(currentlyEquippedItem);
                    }
                    else
                    {
                        UnequipItem(itemAsset);
                    }
                }
               popupInstance.Hide();
                SentAnalytics(result, popupPrefab, itemAsset, prospectiveItem);
            };
        }

        /// <summary>
        /// Analytics are chosen by comparing the popup prefab reference. The confirm popup reports
        /// a change only on a true result; the not-enough popup always reports the cost factor
        /// against the student's craft points.
        /// </summary>
        private void SentAnalytics(bool success, GameObject popupPrefab, AvatarItemAsset itemAsset, UMACharacterItem characterItem)
        {
            if (confirmPopupPrefab == popupPrefab)
            {
                if (success)
                {
                    Analytics.AnalyticsTrackerProxy.instance.SendAvatarItemChanged(characterItem.category, itemAsset._itemName, true);
                }
            }

            if (notEnoughPopupPrefab == popupPrefab)
            {
                Analytics.AnalyticsTrackerProxy.instance.SendAvatarNotEnoughPointsForItem(characterItem.category, itemAsset._itemName, itemAsset.CostFactor, ItemProxy.instance.CraftPoints);
            }
        }


        /// <summary>
        /// Snapshots the current contents of the item's category slot before equipping the preview,
        /// so the returned item holds the state from before the preview. The third argument tells
        /// CreateInstance whether that slot was empty.
        /// </summary>
        private UMACharacterItem GetCurrentItemAndShowPreviewItem(UMACharacterItem prospectiveItem)
        {
            var category = prospectiveItem.category;
            
            var itemCategorySlot = WorkingRecipe.GetItemCategorySlot(category);
            var currentItem = UMACharacterItem.CreateInstance(category, itemCategorySlot, itemCategorySlot.Length == 0);

            EquipItem(prospectiveItem);

            return currentItem;
        }

        /// <summary>
        /// Unequipping means equipping the first blank asset of the first tag that has one,
        /// following the order of the item's tags. If none of its tags has a blank, nothing
        /// changes.
        /// </summary>
        private void UnequipItem(AvatarItemAsset itemAsset)
        {
            AvatarItemAsset blankAsset = null;

            foreach (var tag in itemAsset.Tags)
            {
                var blankAssets = ItemProxy.instance.GetBlankItemsByTag(tag);
                if (blankAssets.Count > 0)
                {
                    blankAsset = blankAssets[0];
                    break;
                }
            }

            if (blankAsset != null)
            {
                EquipItem(Resources.Load<UMACharacterItem>(blankAsset.UmaItem.resourcePath));
            }
        }
        
        /// <summary>
        /// Handlers of ItemAddedEvent run before the panes are refreshed.
        /// </summary>
        private void EquipItem( UMACharacterItem characterItem)
        {
            ItemAddedEvent.Invoke(characterItem);
            ResetItemPanes();
        }

        private void HandleAvatarUpdatedEvent()
        {
            ResetItemPanes();
        }

        private void HandleItemPurchasedEvent(AvatarItemAsset purchasedItem, int itemCost)
        {
            ResetItemPanes();
        }

        // OWN STATUS HELPERS // 

        private ItemOwnStatus DetermineItemOwnStatus(UMACharacterRecipe recipe, AvatarItemAsset itemAsset, UMACharacterItem characterItem)
        {
            var itemOwned = ItemProxy.instance.IsItemOwned(itemAsset);
            var itemEquipped = IsItemEquipped(recipe, characterItem);
            var canPurchaseItem = ItemProxy.instance.CanItemBePurchased(itemAsset);

            if (itemEquipped)
            {
                return ItemOwnStatus.Equipped;
            }
            else if (itemOwned)
            {
                return ItemOwnStatus.Owned;
            }
            else if (canPurchaseItem)
            {
                return ItemOwnStatus.CanPurchase;
            }

            return ItemOwnStatus.CannotPurchase;
        }

        private bool IsItemEquipped(UMACharacterRecipe recipe, UMACharacterItem characterItem)
        {
            return recipe.ContainsItem(characterItem);
        }


        /// <summary>
        /// Returns the first equipped real pane whose item is in the given category, or null if
        /// there is none.
        /// </summary>
        private UMACharacterItem FindCurrentItemOfCategory(UMAItemCategory itemCategory)
        {
            foreach (var panel in currentPanes.Where(p => p.IsItemEquipped))
            {
                if (panel.CharacterItem.category == itemCategory)
                {
                    return panel.CharacterItem;
                }
            }

            return null;
        }
    }
}
