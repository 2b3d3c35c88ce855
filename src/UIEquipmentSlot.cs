	/*
	 * Binds a UI item slot to one slot of an InvEquipment, reading and swapping the item there;
	 * with no equipment set it shows nothing and Replace returns the item unchanged.
	 */
	using System;
	using UnityEngine;
		
	/// <summary>
	/// Equipment slot designed to work with an equipment.
	/// </summary>
	
	[AddComponentMenu("NGUI/Examples/UI Equipment Slot")]
	public class UIEquipmentSlot : UIItemSlot
	{
		public InvEquipment equipment;
		public InvBaseItem.Slot slot;

		protected override InvGameItem observedItem
		{
			get
			{
				return (equipment != null) ? equipment.GetItem(slot) : null;
			}
		}

		protected override InvGameItem Replace (InvGameItem item)
		{
			return (equipment != null) ? equipment.Replace(slot, item) : item;
		}
	}
