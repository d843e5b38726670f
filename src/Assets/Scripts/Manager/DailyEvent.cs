using EvneDor;
using EvneDor.MiderelTrollRace2.DailyEventBulletins;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

//  An event happens over a certain period of time, can be anywhere between a few minutes to a day
//  We get events from our selnorel bulletin tied to data about our catalogue
//  We deserialise our event so we dont have to worry about fuzz nets occasional bugs with c# code generation and types
//  We then maintain an up to date copy of the data
public class DailyEvent
{
    public DailyEventBulletin bulletin { get; private set; }
    public DailyEventBulletin serverBulletin { get; private set; }
    public eDailyEventType type { get; private set; }

    /// <summary>
    /// EventDay maps onto System.DayOfWeek, where 0 is Sunday.
    /// </summary>
    public DayOfWeek dayOfWeek { get { return (DayOfWeek)bulletin.EventDay; } }

    public DateTime startTime { get { return FuzzNetTime.EpochToDateTime(bulletin.StartTimestamp); } }
    public DateTime expiryTime { get { return FuzzNetTime.EpochToDateTime(bulletin.EndTimestamp); } }

    /// <summary>
    /// Goes negative once the event has expired.
    /// </summary>
    public float secondsLeft { get { return (float)(expiryTime - DateTime.UtcNow).TotalSeconds; } }

    // return true if success
    public bool Initialise(DailyEventBulletin pServerBulletin, bool pFromSave)
    {
        // The unmodified server bulletin is kept for the event type and for caching; every rewrite
        // below lands on the copy.
        serverBulletin = pServerBulletin;

        // Dont directly use the server bulletin, as if we ever modify it,
        // we dont want that to be saved into the cache as it will cause a mismatch in data
        bulletin = (DailyEventBulletin)EvneDorTools.ConvertObject(Json.Deserialize(pServerBulletin.Serialise()));

        // We dont want this manager to mess with the serialisation as then the DailyEventManager would be 
        // confused as to which cache key to use
        if (!ProcessBulletin(bulletin, pFromSave))
            return false;

        eDailyEventType type;
        // Read from serverBulletin, but ProcessBulletin only rewrites fields, so the copy and the
        // original resolve to the same type.
        if (!TryEnumFromObject(serverBulletin, out type))
        {
            MoonBug.LogError("[DailyEvent] Unrecognized bulletin : " + serverBulletin.GetType(), false);
            return false;
        }
        this.type = type;

        return true;
    }

    /// <summary>
    /// Returns whether the event can run and may rewrite pBulletin's character, item lists and
    /// discounts, so callers pass a copy. It runs on every Initialise, including loads from save,
    /// so random choices can differ between runs.
    /// </summary>
    public static bool ProcessBulletin(DailyEventBulletin pBulletin, bool pFromSave)
    {
        if (!CharacterManager.Instance.IsBonusCharacterUnlocked())
        {
            Debug.LogError("[DailyEvent] Programmer error Expected miderel to be enabled for events to run.");
            return false;
        }

        if (pBulletin is DailyEventFootballBonus)
        {
            // Football events run only once the tutorial is complete; otherwise the bulletin is
            // rejected.
            return GameController.Instance.tutorialComplete;
        }
		else if (pBulletin is DailyEventMysteryBoxBonus)
		{
			return true;
		}
		else if (pBulletin is DailyEventCharacterBonus)
		{
			DailyEventCharacterBonus bonus = pBulletin as DailyEventCharacterBonus;

			// Can get unknown characters from server
			if (!CharacterManager.Instance.IsCharacterEnabled(bonus.character))
			{
				Debug.LogWarning("[DailyEvent] Randomly selecting character as the one from the server is unknown by the client: " + bonus.character
					+ "  UniqueId: " + pBulletin.Identifier);
				List<int> knownCharacters = new List<int>();
				// Collects every enabled index from 0 to CharacterNames.Length - 1, so an unknown
				// id is replaced by one of these.
				for (int i = 0; i < CharacterManager.Instance.CharacterNames.Length; ++i)
				{
					if (CharacterManager.Instance.IsCharacterEnabled(i))
					{
						knownCharacters.Add(i);
					}
				}

				// Randomly pick a character to save confusion for the user, 
				// they know at least miderel is enabled and possibly they were gifted a character
				int index = UnityEngine.Random.Range(0, knownCharacters.Count);
				bonus.character = knownCharacters[index];
			}
			return true;
		}
        else if (pBulletin is DailyEventTemporaryItem)
        {
            DailyEventTemporaryItem bulletin = pBulletin as DailyEventTemporaryItem;

            List<int> knownStoreIds = new List<int>();
            // Keeps only ids that exist, are enabled and have a known character. For example, [5,
            // 9, 12] with 9 unknown becomes [5, 12]; an empty result rejects the event.
            for (int storeItemIndex = 0; storeItemIndex < bulletin.itemIds.Length; ++storeItemIndex)
            {
                StoreItem item = StoreManager.Instance.FindItemID(bulletin.itemIds[storeItemIndex]);

                // Dont error as the user can still have a happy event and see that they got a free power-up
                if (item == null)
                {
                    Debug.LogWarning("[DailyEvent] Skipped item - Unknown item on client. " + bulletin.itemIds[storeItemIndex]);
                    continue;
                }

                if (!item.ItemEnabled)
                {
                    Debug.LogError("[DailyEvent] Skipped item - Expected server to only send enabled items but received:" + item.Name);
                    continue;
                }

                if (!item.HasKnownCharacters())
                {
                    Debug.LogWarning("[DailyEvent] Skipped item - No known characters on client. " + item.ItemId + " " + item.Name);
                    continue;
                }

                knownStoreIds.Add(bulletin.itemIds[storeItemIndex]);
            }

			if (knownStoreIds.Count == 0)
			{
				Debug.LogError("[DailyEvent] Ignoring bulletin because it has no known items. UniqueId: " + pBulletin.Identifier);
				return false;
			}
			else
			{
				bulletin.itemIds = knownStoreIds.ToArray();
				return true;
			}
        }
        else if (pBulletin is DailyEventItemTrial)
        {
            DailyEventItemTrial bulletin = pBulletin as DailyEventItemTrial;

            List<int> allItems = new List<int>();
            List<int> unpurchasedItems = new List<int>();

            for (int storeItemIndex = 0; storeItemIndex < bulletin.itemIdHints.Length; ++storeItemIndex)
            {
                int itemId = bulletin.itemIdHints[storeItemIndex];
                StoreItem item = StoreManager.Instance.FindItemID(itemId);
                if (item == null)
                {
                    Debug.LogWarning("[DailyEvent] Skipped item - Unknown item on client. " + itemId);
                    continue;
                }

                if (!item.ItemEnabled)
                {
                    Debug.LogError("[DailyEvent] Skipped item - Expected server to only send enabled items but received:" + item.Name);
                    continue;
                }

                if (CharacterManager.CheckHidden(item))
                {
                    Debug.LogWarning("[DailyEvent] Skipped item - It is hidden " + item.Name);
                    continue;
                }


                if (item.Costs.Length == 0)
                {
                    Debug.LogWarning("[DailyEvent] Skipped item - Did not expect trial items to be free. " + item.ItemId + " " + item.Name);
                    continue;
                }

                if (!item.HasKnownCharacters())
                {
                    Debug.LogWarning("[DailyEvent] Skipped item - No known characters on client. " + item.ItemId + " " + item.Name);
                    continue;
                }

                // Owned items go only into allItems and unowned items only into unpurchasedItems,
                // so owned items are chosen only when nothing unowned survived. For example, with
                // hints [3, 4, 7], 3 owned, 4 hidden and 7 unowned, 7 is picked; if 7 were also
                // owned, 3 would be picked.
                if (User.Instance.CheckPurchase(itemId))
                {
                    allItems.Add(itemId);
                    Debug.LogWarning("[DailyEvent] Skipped item - Already purchased. " + item.ItemId + " " + item.Name);
                    continue;
                }

                unpurchasedItems.Add(itemId);
            }

            // Select the smartest item we can trial for the player, choosing an item they dont have first
            List<int> options = unpurchasedItems.Count > 0 ? unpurchasedItems : allItems;
            if (options.Count == 0)
            {
                Debug.LogWarning("[DailyEvent] All item ID's were skipped in event, see earlier logs for details");
                return false;
            }

            // Some items cannot be trialed if the user has already purchased them, select one from the list then
            bulletin.itemIdHints = new int[] { options[UnityEngine.Random.Range(0, options.Count)] };
            return true;
        }
        else if (pBulletin is DailyEventItemDiscount)
        {
            DailyEventItemDiscount bulletin = pBulletin as DailyEventItemDiscount;
            ItemSet pickedItem = null;

            // Find an unpurchased itemset that the player can actually use
            for (int itemSetIndex = 0; itemSetIndex < bulletin.itemSets.Length; ++itemSetIndex)
            {
                ItemSet itemSet = bulletin.itemSets[itemSetIndex];

                List<int> options = new List<int>();
                for (int storeItemIndex = 0; storeItemIndex < itemSet.itemIds.Length; ++storeItemIndex)
                {
                    int itemId = itemSet.itemIds[storeItemIndex];
                    StoreItem item = StoreManager.Instance.FindItemID(itemId);

                    if (item == null)
                    {
                        Debug.LogWarning("[DailyEvent] Skipped item - Unknown item on client. " + itemId);
                        continue;
                    }

                    if (!item.ItemEnabled)
                    {
                        Debug.LogError("[DailyEvent] Skipped item - Expected server to only send enabled items but received:" + item.Name);
                        continue;
                    }

                    if (CharacterManager.CheckHidden(item))
                    {
                        Debug.LogWarning("[DailyEvent] Skipped item - It is hidden " + item.Name);
                        continue;
                    }

                    if (item.Costs.Length == 0)
                    {
                        // This is stupid to have as a bug in the game for players to receive so lets not be too forgiving
                        Debug.LogError("[DailyEvent] Data Error: Skipped item - Did not expect discounted items to be free. " + item.ItemId + " " + item.Name);
                        continue;
                    }

                    // Eventually we'll need to support food/trollcraft/call of doom but the scope of the work is only coin/gems so far
                    if (!HasCoinGemPurchase(item))
                    {
                        Debug.LogError("[DailyEvent]  Data Error: Skipped item - Expected items to cost either coins or gems so we can discount them. " + item.ItemId + " " + item.Name);
                        continue;
                    }

                    if (!item.HasKnownCharacters())
                    {
                        Debug.LogWarning("[DailyEvent] Skipped item - No known characters on client. " + item.ItemId + " " + item.Name);
                        continue;
                    }

                    if (User.Instance.CheckPurchase(item.ItemId))
                    {
                        Debug.LogWarning("[DailyEvent] Skipped item - Already purchased. " + item.ItemId + " " + item.Name);
                        continue;
                    }

                    options.Add(item.ItemId);
                }

                if (options.Count != 0)
                {
                    itemSet.itemIds = options.ToArray();
                    pickedItem = itemSet;
                    break;
                }
            }

            // Both branches reject the event; pFromSave only changes the log, separating a new
            // event from a resumed one whose items have since been bought.
            if (!pFromSave && pickedItem == null)
            {
                MoonBug.LogWarning("[DailyEvent] Ignoring event as we have all items that could be discounted", false);
                return false;
            }

            if (pickedItem == null)
            {
                // Player has probably rebought an item during the event, the bulletin is no longer valid
                MoonBug.LogWarning("[DailyEvent] DailyEvent has been completed", false);
                return false;
            }

            // Could add multiple sets of items later to select a discount from but one set is sufficient for now
            bulletin.itemSets = new ItemSet[] { pickedItem };

			// I'd assume that if a set contains a gem cost then all items would contain the cost but we just verify at least one has it 
			// and we'll wipe out the discount if for some reason no gem
			bool usesGems = false;
			bool usesCoins = false;
            // FindItemID is not null here because options only held ids it already resolved.
            for (int itemIndex = 0; itemIndex < bulletin.itemSets[0].itemIds.Length; ++itemIndex)
            {
                StoreItem item = StoreManager.Instance.FindItemID(bulletin.itemSets[0].itemIds[itemIndex]);
                for (int cost = 0; cost < item.Costs.Length; ++cost)
                {
                    if (item.Costs[cost] is CoinPackage)
                        usesCoins = true;

                    if (item.Costs[cost] is GemPackage)
                        usesGems = true;
                }
            }

			// Only reachable if every chosen item lost its coin and gem costs between the two
			// scans, since HasCoinGemPurchase already filtered on them.
			if (!usesGems && !usesCoins)
			{
				Debug.LogError("[DailyEvent] Error with discounted items: should only be selecting items that have coin or gem costs so we can actually discount them ");
				return false;
			}

			// Zeroes the discount for a currency no chosen item is priced in. For example, a
			// coin-only set keeps coinDiscount and has gemDiscount set to 0.
			if (!usesGems)
				bulletin.gemDiscount = 0;
			if (!usesCoins)
				bulletin.coinDiscount = 0;
			
			return true;
        }
        else
        {
            Debug.LogError("[DailyEvent] Unhandled event: " + pBulletin.Serialise());
            return false;
        }
    }

    /// <summary>
    /// Returns items from the named storefronts that are usable, enabled, visible, unowned and not
    /// free; with pCoinGemPurchasesOnly, each must also have a coin or gem cost.
    /// </summary>
    private static List<StoreItem> FindUnpurchasedItems(string[] pStoreFrontNames, bool pCoinGemPurchasesOnly)
    {
        List<StoreItem> items = new List<StoreItem>();
        for (int storeFrontIndex = 0; storeFrontIndex < pStoreFrontNames.Length; ++storeFrontIndex)
        {
            StoreFront storeFront = StoreManager.Instance.FindStoreFront(pStoreFrontNames[storeFrontIndex]);
            for (int storeItemIndex = 0; storeItemIndex < storeFront.Items.Length; ++storeItemIndex)
            {
                StoreItem item = storeFront.Items[storeItemIndex];
                if (!item.HasKnownCharacters())
                    continue;

                if (!item.ItemEnabled)
                {
                    Debug.LogError("[DailyEvent] Skipped item - Expected server to only send enabled items but received:" + item.Name);
                    continue;
                }

                if (CharacterManager.CheckHidden(item))
                    continue;

                if (User.Instance.CheckPurchase(item.ItemId))
                    continue;

                if (item.Costs.Length == 0)
                    continue;

                if (pCoinGemPurchasesOnly && !HasCoinGemPurchase(item))
                    continue;

                items.Add(item);
            }
        }
        return items;
    }

    /// <summary>
    /// True if any cost is a coin or gem package; an item with no costs returns false.
    /// </summary>
    private static bool HasCoinGemPurchase(StoreItem pItem)
    {
        for (int cost = 0; cost < pItem.Costs.Length; ++cost)
        {
            if (pItem.Costs[cost] is CoinPackage || pItem.Costs[cost] is GemPackage)
                return true;
        }

        return false;
    }

    // We are passing around enum pointers for multiple reasons
    // - There are not many properties in this class and using virtual methods for saving, cleaning, initialising etc is far more code IMO
    // - We dont have to touch DailyEvents to make changes to the bulletin objects, the focus is just on having a neat serialization process
    public static bool TryEnumFromObject(DailyEventBulletin pBulletin, out eDailyEventType pType)
    {
        if (pBulletin is DailyEventCharacterBonus)
        {
            pType = eDailyEventType.CharacterBonus;
            return true;
        }

        if (pBulletin is DailyEventTemporaryItem)
        {
            pType = eDailyEventType.TemporaryItem;
            return true;
        }

        if (pBulletin is DailyEventMysteryBoxBonus)
        {
            pType = eDailyEventType.MysteryBoxBonus;
            return true;
        }

        if (pBulletin is DailyEventItemTrial)
        {
            pType = eDailyEventType.ItemTrial;
            return true;
        }

        if (pBulletin is DailyEventItemDiscount)
        {
            pType = eDailyEventType.ItemDiscount;
            return true;
        }

        if (pBulletin is DailyEventFootballBonus)
        {
            pType = eDailyEventType.FootballCoinBonus;
            return true;
        }

        pType = eDailyEventType.MysteryBoxBonus;
        return false;
    }

    /// <summary>
    /// Reads itemSets[0] because ProcessBulletin leaves exactly one set. Trials report 1.0 for both
    /// currencies; discounts report server values, already zeroed for currencies the set does not
    /// use.
    /// </summary>
    public bool GetDiscountedItems(out int[] pStoreItemIds, out float pDiscountCoins, out float pDiscountGems)
    {
        if (type == eDailyEventType.ItemDiscount)
        {
            DailyEventItemDiscount bullet = (DailyEventItemDiscount)bulletin;
            pStoreItemIds = bullet.itemSets[0].itemIds;
            pDiscountCoins = (float)bullet.coinDiscount;
            pDiscountGems = (float)bullet.gemDiscount;
            return true;
        }

        if (type == eDailyEventType.ItemTrial)
        {
            DailyEventItemTrial bullet = (DailyEventItemTrial)bulletin;
            pStoreItemIds = bullet.itemIdHints;
            pDiscountCoins = 1.0f;
            pDiscountGems = 1.0f;
            return true;
        }

        pStoreItemIds = null;
        pDiscountCoins = 0.0f;
        pDiscountGems = 0.0f; ;
        return false;
    }

    public bool IsItemTrial(int pItemId)
    {
        DailyEventItemTrial bullet = bulletin as DailyEventItemTrial;
        if (bullet != null)
        {
            for (int id = 0; id < bullet.itemIdHints.Length; ++id)
            {
                if (pItemId == bullet.itemIdHints[id])
                    return true;
            }
        }

        return false;
    }

	public bool IsTemporaryItemEnabled(int pItemId)
	{
		DailyEventTemporaryItem bullet = bulletin as DailyEventTemporaryItem;
		if (bullet != null)
		{
			for (int id = 0; id < bullet.itemIds.Length; ++id)
			{
				if (pItemId == bullet.itemIds[id])
					return true;
			}
		}

		return false;
	}

    /// <summary>
    /// Only trial and discount events change store prices; every other type is a no-op here and in
    /// EndEvent.
    /// </summary>
    public void BeginEvent()
    {
        switch (type)
        {
            case eDailyEventType.ItemTrial:
            case eDailyEventType.ItemDiscount:
                ApplyItemDiscounts();
                break;
        }
    }

    public void ApplyItemDiscounts()
    {
        StoreFront[] storeFronts = StoreManager.Instance.StoreFrontList;
        int[] itemIds;
        float discountCoins, discountGems;
        if (GetDiscountedItems(out itemIds, out discountCoins, out discountGems))
        {
            for (int storeFrontIndex = 0; storeFrontIndex < storeFronts.Length; ++storeFrontIndex)
            {
                for (int storeItemIndex = 0; storeItemIndex < storeFronts[storeFrontIndex].Items.Length; ++storeItemIndex)
                {
                    StoreItem item = storeFronts[storeFrontIndex].Items[storeItemIndex];
                    // Matches by id across every storefront, so an item listed in several
                    // storefronts is discounted in each.
                    if (Array.IndexOf(itemIds, item.ItemId) != -1)
                    {
                        item.SetDiscountedCosts(discountCoins, discountGems);
                    }
                }
            }
        }
    }

    public void EndEvent()
    {
        switch (type)
        {
            case eDailyEventType.ItemTrial:
            case eDailyEventType.ItemDiscount:
                RemoveItemDiscounts();
                break;
        }
    }

    private void RemoveItemDiscounts()
    {
        StoreFront[] storeFronts = StoreManager.Instance.StoreFrontList;

        int[] itemIds;
        float discountCoins, discountGems;
        // The return value is ignored because EndEvent only calls this for trial and discount
        // types, for which itemIds is always set.
        GetDiscountedItems(out itemIds, out discountCoins, out discountGems);

        for (int storeFrontIndex = 0; storeFrontIndex < storeFronts.Length; ++storeFrontIndex)
        {
            for (int storeItemIndex = 0; storeItemIndex < storeFronts[storeFrontIndex].Items.Length; ++storeItemIndex)
            {
                StoreItem item = storeFronts[storeFrontIndex].Items[storeItemIndex];
                if (Array.IndexOf(itemIds, item.ItemId) != -1)
                {
                    item.RemoveDiscount();
                }
            }
        }
    }

    public bool IsDailyEventItem(int pItemId)
    {
        // Covers trials, discounts and temporary items; every other type owns no items and returns
        // false.
        switch (type)
        {
            case eDailyEventType.ItemTrial:
                {
                    DailyEventItemTrial bullet = bulletin as DailyEventItemTrial;
                    for (int itemIndex = 0; itemIndex < bullet.itemIdHints.Length; ++itemIndex)
                    {
                        if (bullet.itemIdHints[itemIndex] == pItemId)
                        {
                            // The item is a daily event 'item trial'
                            return true;
                        }
                    }
                }
                break;

            case eDailyEventType.ItemDiscount:
                {
                    DailyEventItemDiscount bullet = bulletin as DailyEventItemDiscount;
                    ItemSet itemSet = bullet.itemSets[0];
                    for (int itemIndex = 0; itemIndex < itemSet.itemIds.Length; ++itemIndex)
                    {
                        if (itemSet.itemIds[itemIndex] == pItemId)
                        {
                            // The item is a daily event 'item discount'
                            return true;
                        }
                    }
                }
                break;

			case eDailyEventType.TemporaryItem:
				{
					DailyEventTemporaryItem bullet = bulletin as DailyEventTemporaryItem;
					for (int itemIndex = 0; itemIndex < bullet.itemIds.Length; ++itemIndex)
					{
						if (bullet.itemIds[itemIndex] == pItemId)
						{
							// The item is a daily event 'temporary item'
							return true;
						}
					}
				}
				break;
        }

        // The item is not part of this daily event
        return false;
    }
}
