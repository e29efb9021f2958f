/*
 * Keeps the stars a fixed height above the head each frame. Once the game ends or a collect screen
 * shows, it fades their sound out over fadeTime.
 */
using System.Collections;
using UnityEngine;

public class DizzyStars : MonoBehaviour
{
	public float offset = 0.25f;

	public Transform head;

	public AudioSource sound;

	private bool soundFaded;

	private float fadeTime = 1f;

	private void Awake()
	{
		this.sound = base.GetComponent<AudioSource>();
	}

	private void Update()
	{
		base.transform.position = this.head.position + new Vector3(0f, this.offset, 0f);
		if (GameManager.gameOver || HUDManager.instance.GetCurrentScreen() == HUDManager.Screen.PresentCollect || HUDManager.instance.GetCurrentScreen() == HUDManager.Screen.GiftCollect)
		{
			if (!this.soundFaded)
			{
				base.StartCoroutine(this.FadeOutSound());
			}
		}
	}

	private IEnumerator FadeOutSound()
	{
		// The flag is set before the first yield so Update does not start a second fade on the
		// next frame.
		this.soundFaded = true;
		float time = 0f;
		while (time < this.fadeTime)
		{
			// Volume falls linearly; halfway through a one-second fade it is 0.5.
			this.sound.volume = 1f - time / this.fadeTime;
			time += Time.deltaTime;
			yield return null;
		}
		this.sound.Stop();
		yield break;
	}
}
