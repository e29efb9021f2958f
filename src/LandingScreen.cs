/*
 * On the first enable, while no distance has been travelled, narrows the landing screen to the
 * play path: customization is hidden, both start buttons are disabled with the icon dimmed, the
 * tutorial hand appears, and notification interaction is turned off. The setup flag makes this
 * happen once per component.
 */
using UnityEngine;
using UnityEngine.UI;

public class LandingScreen : MonoBehaviour
{
	bool setup;

	void OnEnable()
	{
		// Once any distance is recorded, the landing screen is left as it is.
		if (GameData.GetTravelledDistanceTotal() > 0 || setup)
		{
			return;
		}

		if (!setup) {Setup ();}	
	}

	void Setup()
	{
		NotificationArea notificationManager = transform.Find("NotificationArea").GetComponent<NotificationArea>();

		GameObject customButtons = transform.Find("ButtonRow/Customization").gameObject;
		Button startButton1 = transform.Find(string.Format("ButtonRow/Start/Empty")).GetComponent<Button>();
		Button startButton2 = transform.Find(string.Format("ButtonRow/Start/Add")).GetComponent<Button>();
		GameObject tutorialHand = transform.Find("ButtonRow/Start/Play/TutorialHand").gameObject;

		startButton1.GetComponentInChildren<TweenColor>().enabled = false;
		startButton1.transform.Get<Image>("Icon").color = new Color(1, 1, 1, 0.5f);

		customButtons.SetActive(false);
		startButton1.interactable = false;
		startButton2.interactable = false;
		tutorialHand.SetActive(true);

		notificationManager.EnableInteraction(false);

		setup = true;
	}
}
