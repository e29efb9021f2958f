/*
 * Shows the one child icon that matches the static selectedAbility, or none when it is None.
 * Refresh hides all five icons and then shows the match. It runs on enable and, through Update,
 * whenever other code changes selectedAbility.
 */
using UnityEngine;

public class SpecialWindow : MonoBehaviour {

	/// <summary>
	/// Static, so other code can set it without holding a reference to this window.
	/// </summary>
	public static Vehicle.Ability selectedAbility = Vehicle.Ability.None;
	private Vehicle.Ability lastAbility;

	private GameObject money;
	private GameObject missiles;
	private GameObject shield;
	private GameObject lmg;
	private GameObject armor;

	void Awake(){
		money = transform.Find("Money").gameObject;
		missiles = transform.Find("Missiles").gameObject;
		shield = transform.Find("Shield").gameObject;
		lmg = transform.Find("LMG").gameObject;
		armor = transform.Find("Armor").gameObject;
	}

	void OnEnable(){
		Refresh ();
	}

	void Refresh(){
		money.SetActive (false);
		missiles.SetActive (false);
		shield.SetActive (false);
		lmg.SetActive (false);
		armor.SetActive (false);

		switch (selectedAbility) {
			case Vehicle.Ability.None:
				break;
			case Vehicle.Ability.Money:
				money.SetActive (true);
				break;
			case Vehicle.Ability.Missiles:
				missiles.SetActive (true);
				break;
			case Vehicle.Ability.Shield:
				shield.SetActive (true);
				break;
			case Vehicle.Ability.LMG:
				lmg.SetActive (true);
				break;
			case Vehicle.Ability.Armor:
				armor.SetActive (true);
				break;
		}
		// Recorded so that Update refreshes only when the selection changes, not every frame.
		lastAbility = selectedAbility;
	}

	void Update(){
		if (selectedAbility != lastAbility) {
			Refresh ();
		}
	}
}
