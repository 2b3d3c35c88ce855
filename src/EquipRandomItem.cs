	using System;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// Example script that will equip a random inventory item onto the specified equipment.
	/// If you have a UIEquipment type of script dealing with visuals, it will visibly show a new item.
	/// </summary>

	[AddComponentMenu("NGUI/Examples/Equip Random Item")]
	public class EquipRandomItem : MonoBehaviour
	{
		public InvEquipment equipment;

		void OnClick ()
		{
			if (equipment == null) return;
			// Picks only from the first database in InvDatabase.list.
			List<InvBaseItem> items = InvDatabase.list[0].items;
			if (items.Count == 0) return;

			// Integer Random.Range excludes the upper bound, giving quality 0 to 11.
			int qualityLevels = 12;

			// Randomly pick an item
			int index = UnityEngine.Random.Range(0, items.Count);
			InvBaseItem bi = items[index];

			// Create a new equippable item
			InvGameItem item = new InvGameItem(index, bi);

			// The item should have a random quality
			item.quality = (InvGameItem.Quality)UnityEngine.Random.Range(0, qualityLevels);

			// Calculate the item's level
			item.itemLevel = NGUITools.RandomRange(bi.minItemLevel, bi.maxItemLevel);

			// Update the equipment's visible attachments
			equipment.Equip(item);
		}
	}
