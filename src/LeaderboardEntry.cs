/*
 * One leaderboard row: Setup stores the replay metadata, finds the name, rank, distance and button
 * children by name, fills in the texts from the metadata, and enables the component and its
 * object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntry : MonoBehaviour
{
	[NonSerialized] public Text nameText;
	[NonSerialized] public Text rankText;
	[NonSerialized] public Text distanceText;
	[NonSerialized] public Button button;

	private ReplayMetaData replay;

	void Start()
	{
		// Both Start and Setup look up the fields, so they exist whichever runs first.
		AssignFields();

		// The listener is empty, so a click does nothing.
		button.onClick.AddListener(() => { });
	}

	public void Setup(ReplayMetaData metadata)
	{
		replay = metadata;
		base.enabled = true;

		AssignFields();

		nameText.text = replay.GetName();
		distanceText.text = replay.GetDistance();
		rankText.text = replay.GetRank();

		base.gameObject.SetActive(true);
	}

	private void AssignFields()
	{
		var t = base.transform;

		button = t.Find("SocialButton").GetComponent<Button>();
		nameText = t.Find("Name").GetComponent<Text>();
		rankText = t.Find("Rank").GetComponent<Text>();
		distanceText = t.Find("Distance").GetComponent<Text>();
	}
}
