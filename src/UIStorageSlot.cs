	using System;
	using UnityEngine;
		
	/// <summary>
	/// Storage slot designed to work with an item storage.
	/// </summary>
	
	[AddComponentMenu("NGUI/Examples/UI Storage Slot")]
	public class UIStorageSlot : UIItemSlot
	{
		public UIItemStorage storage;
		public int slot = 0;

		protected override InvGameItem observedItem
		{
			get
			{
				// With no storage assigned the slot shows nothing.
				return (storage != null) ? storage.GetItem(slot) : null;
			}
		}

		protected override InvGameItem Replace (InvGameItem item)
		{
			// With no storage the item is returned unchanged, so nothing is stored.
			return (storage != null) ? storage.Replace(slot, item) : item;
		}
	}
