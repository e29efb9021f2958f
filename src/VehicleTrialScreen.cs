/*
 * Offers a free trial of one random vehicle. It picks only from vehicles that aren't owned, aren't
 * special and are flagged for the store. SetupTrialOffer must run before the screen is enabled,
 * because OnEnable reads the chosen static trialVehicle. The player answers with the buttons or
 * the gamepad Back button. The answer is saved, the screen plays its exit animation, the game
 * restarts, and the choice is reset to -1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;


public class VehicleTrialScreen : MonoBehaviour
{
	public static System.Action onTrialOpened;
	public static System.Action onTrialClosed;
	
	
	Button accept;
	Button decline;
	
	Text header;
	Text footer;
	
	static int trialVehicle = -1;
	
	
	void Awake()
	{
		accept = transform.Find("Accept").GetComponent<Button>();
		accept.onClick.AddListener(() => {TrialResponse(true);AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);});
		
		decline = transform.Find("Decline").GetComponent<Button>();
		decline.onClick.AddListener(() => {TrialResponse(false);AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);});
		
		header = transform.Find("Header").GetComponentInChildren<Text>();
		footer = transform.Find("Footer").GetComponentInChildren<Text>();
        // Hides the player's vehicle while this screen is in use.
        GameManager.instance.playerVehicle.gameObject.SetActive(false);

    }
	
	void OnEnable()
	{
		header.text = Translation.Get("trialscreen.trialthiscar");
		footer.text = VehicleInfoSet.instance.data[trialVehicle].label.ToUpper();
	    // Shows the offered vehicle model; assumes SetupTrialOffer chose a valid index.
	    GameManager.instance.CreatUIVehicle(trialVehicle);
		if (onTrialOpened != null)
			onTrialOpened();
		
		Gamepad.SetFirstButtonForNavigation(accept);
	}

	void Update()
	{
		if (Gamepad.GetButtonDown(Gamepad.Button.BACK))
		{
			Debug.Log("lordetec--VehicleTrialScreen--Escape--BACK=="+Gamepad.GetButtonDown(Gamepad.Button.BACK));
			TrialResponse(false);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		}
	}



	public static bool SetupTrialOffer()
	{
		trialVehicle = -1;
		
		var infoSet=VehicleInfoSet.instance;
		VehicleInfo[] vehicles = infoSet.data;
		int length = vehicles.Length;
        List<int> validSeed = new List<int>(length);
        for (int i = 0; i < length; i++)
        {
            if (!GameData.GetVehicleAvailable(i) &&
        !vehicles[i].special &&
        vehicles[i].available_store)
                validSeed.Add(i);
        }


        // A trial is offered only when candidates exceed a fifth of all vehicles, using integer
        // division. With 23 vehicles, 23/5 is 4, so at least five candidates are needed.
        if (validSeed.Count>length/5)
            trialVehicle = validSeed[UnityEngine.Random.Range(0, validSeed.Count)];
		
		return trialVehicle >= 0;
	}
	
	void TrialResponse(bool accept)
	{
		// Ignores responses when no offer is pending. The reset at the end also blocks a second
		// response.
		if (trialVehicle < 0)
			return;
		
		if (accept)
		{
			StartScreen.quickRestart = false;
			GameData.ActivateTrial(trialVehicle);
		}
		else
		{
			GameData.RejectTrial();
		}
		GameData.Save(false);
		
		GetComponent<Animator>().SetTrigger("OnExit");
		GameManager.instance.Restart(false,true);		
		Analytics.FreeTrial(trialVehicle, accept);
		trialVehicle = -1;
	}
}
