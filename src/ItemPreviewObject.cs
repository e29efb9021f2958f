using UnityEngine;

/// <summary>
/// A 3D item shown by the preview racks and popups. ItemPreviewSystem makes and keeps them; a user
/// borrows one (parents it, moves it) and hands it back with Release.
/// </summary>
public class ItemPreviewObject : MonoBehaviour
{
	/// <summary>
	/// Lets the player spin the item by dragging (the Pivot on the same object), as while it is
	/// inspected; off on the rack.
	/// </summary>
	public void SetInteractible(bool on)
	{
		var pivot = GetComponent<Pivot>();
		if (pivot != null)
		{
			pivot.interactable = on;
		}
	}

	/// <summary>
	/// Hidden and moved back under the preview system, ready for the next request for the same item.
	/// </summary>
	public virtual void Release()
	{
		ItemPreviewSystem.instance.Return(this);
	}
}
