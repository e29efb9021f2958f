using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pack diorama (made from a prefab by the pack shop, not kept by ItemPreviewSystem) that shows
/// the vehicles and costumes of one pack on its stands.
/// </summary>
public class PackPreviewObject : ItemPreviewObject
{
	/// Where the pack's items stand, in pack order. Items beyond the last stand are left out.
	public Transform[] stands = new Transform[0];

	private readonly List<ItemPreviewObject> items = new List<ItemPreviewObject>();

	/// <summary>
	/// Puts the pack's vehicles and costumes on the stands. Ids that are neither (such as a pack in
	/// the pack) take no stand.
	/// </summary>
	public void Skin(PurchasePacks.Pack pack)
	{
		ReleaseItems();
		if (pack == null || pack.productIDs == null)
		{
			return;
		}

		foreach (string id in pack.productIDs)
		{
			if (items.Count >= stands.Length)
			{
				break;
			}
			ItemPreviewObject item = null;
			int vehicle = VehicleInfoSet.instance.GetIndex(id);
			if (vehicle > -1)
			{
				item = ItemPreviewSystem.instance.GetPreviewObject(ItemPreviewSystem.ItemType.Vehicle, vehicle);
			}
			else
			{
				CostumeItemInfo costume = CostumeInfoSet.instance.GetData(id);
				if (costume != null)
				{
					item = ItemPreviewSystem.instance.GetPreviewObject((ItemPreviewSystem.ItemType)costume.driver, costume.index);
				}
			}
			if (item == null)
			{
				continue;
			}
			item.transform.SetParent(stands[items.Count], false);
			item.transform.localPosition = Vector3.zero;
			item.transform.localRotation = Quaternion.identity;
			items.Add(item);
		}
	}

	/// <summary>
	/// The borrowed items go back to the preview system and the diorama itself is destroyed.
	/// </summary>
	public override void Release()
	{
		ReleaseItems();
		Destroy(gameObject);
	}

	private void ReleaseItems()
	{
		foreach (ItemPreviewObject item in items)
		{
			// An item destroyed meanwhile, or taken by another user, is not touched.
			if (item != null && item.transform.IsChildOf(transform))
			{
				item.Release();
			}
		}
		items.Clear();
	}
}
