	using UnityEngine;

	/// <summary>
	/// Attachment point binds a transform to a specific inventory slot.
	/// Usually you would have a Transform that would serve as a "Right Hand", "Left Hand", "Head", "Chest", or other slot
	/// where you can attach visuals of an inventory item.
	/// </summary>

	[AddComponentMenu("NGUI/Examples/Item Attachment Point")]
	public class InvAttachmentPoint : MonoBehaviour
	{
		public InvBaseItem.Slot slot;

		GameObject mPrefab;
		GameObject mChild;

		public GameObject Attach (GameObject prefab)
		{
			// Attaching the same prefab again is a no-op that returns the existing child. Passing
			// null removes the current visual.
			if (mPrefab != prefab)
			{
				mPrefab = prefab;
			
				// Remove previous visual child
				if (mChild != null) Destroy(mChild);

				// Create a new visual child
				if (mPrefab != null)
				{
					Transform t = transform;
					mChild = GameObject.Instantiate(mPrefab, t.position, t.rotation) as GameObject;
					Transform ct = mChild.transform;
					// Parented after spawning, then local values are reset. This places it exactly
					// at the point with unit scale, whatever the prefab's own transform.
					ct.parent = t;
					ct.localPosition = Vector3.zero;
					ct.localRotation = Quaternion.identity;
					ct.localScale = Vector3.one;
				}
			}
			return mChild;
		}
	}
