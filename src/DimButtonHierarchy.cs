/*
 * Dims a set of UI graphics while the Button on the same object is not interactable and restores
 * their original colours when it is. Awake records each starting colour and a darkened copy.
 * Update swaps between them only when the interactable state changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class DimButtonHierarchy : MonoBehaviour
{
	public Graphic[] images;

	private Color[] startColors;

	private Color[] dimmedColors;

	private Button parentButton;

	/// <summary>
	/// Starting at true means a button that begins non-interactable is dimmed on the first Update.
	/// </summary>
	private bool lastInteractibleState = true;

	private void Awake()
	{
		this.startColors = new Color[this.images.Length];
		this.dimmedColors = new Color[this.images.Length];
		for (int i = 0; i < this.images.Length; i++)
		{
			this.startColors[i] = this.images[i].color;
			// Each RGB channel is cut to 40% and alpha becomes 1, so (1, 0.5, 0) turns into (0.4,
			// 0.2, 0).
			Vector3 vector = new Vector3(this.startColors[i].r, this.startColors[i].g, this.startColors[i].b) * 0.4f;
			this.dimmedColors[i] = new Color(vector.x, vector.y, vector.z);
		}
		this.parentButton = base.GetComponent<Button>();
	}

	private void Update()
	{
		if (this.parentButton.interactable != this.lastInteractibleState)
		{
			for (int i = 0; i < this.images.Length; i++)
			{
				this.images[i].color = ((!this.parentButton.interactable) ? this.dimmedColors[i] : this.startColors[i]);
			}
			this.lastInteractibleState = this.parentButton.interactable;
		}
	}
}
