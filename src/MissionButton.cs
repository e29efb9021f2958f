/*
 * Keeps the missions button's badge in step with MissionsSystem. It refreshes on enable and on
 * each of four mission events, showing at most one of the prize, new or counter badges.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionButton : MonoBehaviour
{
	Text counterTxt;
	GameObject counterObj;
	GameObject prizeObj;
	GameObject newObj;

	void Awake()
	{
		counterObj = transform.Find("Counter").gameObject;
		counterTxt = counterObj.GetComponentInChildren<Text>(true);
		prizeObj = transform.Find("Prize").gameObject;
		newObj = transform.Find("New").gameObject;
	}

	void OnEnable()
	{
		Refresh();
		MissionsSystem.onProcess += Refresh;
		MissionsSystem.onRewardOffered += Refresh;
		MissionsSystem.onRewardOwed += Refresh;
		MissionsSystem.onRewardOwedAwarded += Refresh;
	}

	void OnDisable()
	{
		MissionsSystem.onProcess -= Refresh;
		MissionsSystem.onRewardOffered -= Refresh;
		MissionsSystem.onRewardOwed -= Refresh;
		MissionsSystem.onRewardOwedAwarded -= Refresh;
	}

	void Refresh()
	{
		if (MissionsSystem.RewardOwed())
		{
			counterObj.SetActive(false);
			prizeObj.SetActive(true);
			newObj.SetActive(false);
		}
		else if (!MissionsSystem.HasHadMissionsAssignedBefore() || (MissionsSystem.HasHadMissionsAssignedBefore() && MissionsSystem.GetTimeSinceAssignedMissionsLast().Days >= 1))
		{
			counterObj.SetActive(false);
			prizeObj.SetActive(false);
			newObj.SetActive(true);
		}
		else if (MissionsSystem.GetTimeSinceAssignedMissionsLast().Days < 1 && MissionsSystem.GetAssignedMissionsRemaining() > 0)
		{
			counterObj.SetActive(true);
			prizeObj.SetActive(false);
			newObj.SetActive(false);
			counterTxt.text = MissionsSystem.GetAssignedMissionsRemaining().ToString();
		}
		else
		{
			counterObj.SetActive(false);
			prizeObj.SetActive(false);
			newObj.SetActive(false);
		}
	}
}
