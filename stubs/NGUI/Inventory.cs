// Stand-in for the inventory classes of NGUI's examples (InvBaseItem, InvGameItem, InvDatabase,
// InvEquipment, UIItemStorage, UIItemSlot) that EquipItems, EquipRandomItem, InvAttachmentPoint,
// UIEquipmentSlot and UIStorageSlot use: item kinds kept in databases, items made from them,
// equipment shown through attachment points, storage, and slots that swap the carried item.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>A kind of item, kept in a database.</summary>
[Serializable]
public class InvBaseItem
{
    public enum Slot { None, Head, Feet, MainHand }

    public int id16;
    public string name = "";
    public string iconName = "";
    public Slot slot;
    public int minItemLevel = 1;
    public int maxItemLevel = 50;
    public GameObject attachment;
}

/// <summary>One item of a kind, with its own quality and level.</summary>
[Serializable]
public class InvGameItem
{
    public enum Quality { Broken, Poor, Worn, Plain, Sturdy, Fine, Good, Crafted, Superior, Enchanted, Epic, Legendary }

    public Quality quality = Quality.Sturdy;
    public int itemLevel = 1;
    InvBaseItem mBaseItem;

    public InvGameItem(int id, InvBaseItem baseItem)
    {
        mBaseItem = baseItem;
    }

    public InvBaseItem baseItem
    {
        get { return mBaseItem; }
    }

    public string name
    {
        get { return mBaseItem == null ? "" : quality + " " + mBaseItem.name; }
    }
}

/// <summary>
/// A list of item kinds. An item's full ID is the database's ID times 65536 plus the item's id16.
/// The scene that would hold the databases is missing, so asking for the list when none is live
/// makes an empty one.
/// </summary>
public class InvDatabase : MonoBehaviour
{
    static List<InvDatabase> mList = new List<InvDatabase>();

    public int databaseID;
    public List<InvBaseItem> items = new List<InvBaseItem>();

    void OnEnable()
    {
        mList.Add(this);
    }

    void OnDisable()
    {
        mList.Remove(this);
    }

    public static List<InvDatabase> list
    {
        get
        {
            mList.RemoveAll(d => d == null);
            if (mList.Count == 0)
            {
                new GameObject("InvDatabase").AddComponent<InvDatabase>();
            }
            return mList;
        }
    }

    public static InvBaseItem FindByID(int id)
    {
        InvDatabase db = list.FirstOrDefault(d => d.databaseID == (id >> 16));
        return db == null ? null : db.items.FirstOrDefault(i => i.id16 == (id & 0xFFFF));
    }
}

/// <summary>The items worn, one per slot, each shown through the InvAttachmentPoint of its slot.</summary>
public class InvEquipment : MonoBehaviour
{
    InvGameItem[] mItems = new InvGameItem[Enum.GetValues(typeof(InvBaseItem.Slot)).Length];

    /// <summary>Puts the item in its slot; gives back the item taken off (or the item, if it has no slot).</summary>
    public InvGameItem Equip(InvGameItem item)
    {
        if (item == null || item.baseItem == null)
        {
            return item;
        }
        return Replace(item.baseItem.slot, item);
    }

    /// <summary>Swaps the slot's item for this one (null empties it); an item of another slot is refused and given back.</summary>
    public InvGameItem Replace(InvBaseItem.Slot slot, InvGameItem item)
    {
        if (slot == InvBaseItem.Slot.None || (item != null && (item.baseItem == null || item.baseItem.slot != slot)))
        {
            return item;
        }
        InvGameItem previous = mItems[(int)slot];
        mItems[(int)slot] = item;
        // InvAttachmentPoint is one of the game's scripts, which this library cannot name.
        foreach (MonoBehaviour point in GetComponentsInChildren<MonoBehaviour>(true).Where(p => p.GetType().Name == "InvAttachmentPoint"))
        {
            if (slot.Equals(point.GetType().GetField("slot").GetValue(point)))
            {
                point.GetType().GetMethod("Attach").Invoke(point, new object[] { item != null ? item.baseItem.attachment : null });
            }
        }
        return previous;
    }

    public InvGameItem GetItem(InvBaseItem.Slot slot)
    {
        return mItems[(int)slot];
    }
}

/// <summary>A row of item places, maxItemCount long.</summary>
public class UIItemStorage : MonoBehaviour
{
    public int maxItemCount = 8;
    List<InvGameItem> mItems = new List<InvGameItem>();

    public InvGameItem GetItem(int slot)
    {
        return slot >= 0 && slot < mItems.Count ? mItems[slot] : null;
    }

    /// <summary>Puts the item at the place and gives back what was there; outside the row the item is given back.</summary>
    public InvGameItem Replace(int slot, InvGameItem item)
    {
        if (slot < 0 || slot >= maxItemCount)
        {
            return item;
        }
        while (mItems.Count <= slot)
        {
            mItems.Add(null);
        }
        InvGameItem previous = mItems[slot];
        mItems[slot] = item;
        return previous;
    }
}

/// <summary>
/// A place that shows an item (its icon and name); a click swaps the item carried by the pointer
/// with the one in the place.
/// </summary>
public abstract class UIItemSlot : MonoBehaviour
{
    /// <summary>The item carried by the pointer, shared by all slots.</summary>
    public static InvGameItem draggedItem;

    public UISprite icon;
    public UILabel label;

    protected abstract InvGameItem observedItem { get; }

    protected abstract InvGameItem Replace(InvGameItem item);

    void OnClick()
    {
        if (draggedItem != null || observedItem != null)
        {
            draggedItem = Replace(draggedItem);
        }
    }

    void Update()
    {
        InvGameItem item = observedItem;
        if (icon != null)
        {
            icon.spriteName = item != null && item.baseItem != null ? item.baseItem.iconName : "";
        }
        if (label != null)
        {
            label.text = item != null ? item.name : "";
        }
    }
}
