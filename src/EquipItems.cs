	using System;
	using UnityEngine;

	/// <summary>
	/// This script allows you to specify several items that will be added to the InvEquipment script at start.
	/// </summary>

	[AddComponentMenu("NGUI/Examples/Equip Items")]
	public class EquipItems : MonoBehaviour
	{
		/// <summary>
		/// IDs are looked up in InvDatabase. Unknown IDs log a warning and are skipped.
		/// </summary>
		public int[] itemIDs;

		void Start ()
		{
			if (itemIDs != null && itemIDs.Length > 0)
			{
				// Cache the script
				InvEquipment equipment = GetComponent<InvEquipment>();
				if (equipment == null) equipment = gameObject.AddComponent<InvEquipment>();

				// Random.Range with ints excludes the upper bound, so quality is 0 to 11.
				int qualityLevels = 12;

				// Go through all item IDs
				for (int i = 0, imax = itemIDs.Length; i < imax; ++i)
				{
					int id = itemIDs[i];

					// Find the database item using the ID
					InvBaseItem bi = InvDatabase.FindByID(id);

					if (bi != null)
					{
						// Create a new equippable item
						InvGameItem item = new InvGameItem(id, bi);

						// The item should have a random quality
						item.quality = (InvGameItem.Quality)UnityEngine.Random.Range(0, qualityLevels);

						// Calculate the item's level
						item.itemLevel = NGUITools.RandomRange(bi.minItemLevel, bi.maxItemLevel);

						// Update the equipment's visible attachments
						equipment.Equip(item);
					}
					else Debug.LogWarning("Can't resolve the item ID of " + id);
				}
			}
			
			// Removes only this component after a single run, even when itemIDs is empty. The
			// equipment stays.
			Destroy(this);
		}
	}
