/*
 * Shows the credits with a back button that returns to settings; gamepad Back does the same. On
 * Start, the English role headings in the credits text are replaced with translated strings.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsScreen : MonoBehaviour {

	private Button backButton;
	public Text targetText;

	void Awake(){
		backButton = transform.Find("Back").GetComponent<Button>();
		
		backButton.onClick.AddListener(
			() => {
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
			HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
		});

		// Overwrites whatever targetText held with the RiderCredits child found by path.
		targetText = transform.Find("Text (1)/RiderCredits").GetComponent<Text>();
	}
	
	void Start()
	{
		LocalizeCredits();
	}

	void OnEnable(){
		Gamepad.SetFirstButtonForNavigation(backButton);
	}

	void Update()
	{
		// Mirrors the back button listener, with the same sound and destination.
		if(Gamepad.GetButtonDown(Gamepad.Button.BACK)){
			Debug.Log("dbg--CrashScreen--Escape=="+Gamepad.Button.BACK);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
			HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
		}
	}
	
	
	/// <summary>
	/// Plain substring replacement, run once on Start, so each heading must match the text exactly.
	/// Lead 3D Artist is replaced before 3D Art, which keeps the longer heading from being partly
	/// rewritten first. The Music heading reuses the settings screen's key.
	/// </summary>
	void LocalizeCredits()
	{
		
		string customizeText = targetText.text;
		
		customizeText = customizeText.Replace("Created By", Translation.Get("credits.createdby"));
		customizeText = customizeText.Replace("Producers", Translation.Get("credits.producers"));
		customizeText = customizeText.Replace("Lead Designer", Translation.Get("credits.leaddesigner"));
		customizeText = customizeText.Replace("Lead Programmer", Translation.Get("credits.leadprogrammer"));
		customizeText = customizeText.Replace("Lead 3D Artist", Translation.Get("credits.leadartist"));
		customizeText = customizeText.Replace("Programming", Translation.Get("credits.programming"));
		customizeText = customizeText.Replace("3D Art", Translation.Get("credits.3dart"));
		customizeText = customizeText.Replace("Marketing & Social Media", Translation.Get("credits.marketing"));
		customizeText = customizeText.Replace("Animation", Translation.Get("credits.animation"));
		customizeText = customizeText.Replace("Audio", Translation.Get("credits.audio"));
		customizeText = customizeText.Replace("2D Art & Concept", Translation.Get("credits.concept"));
		customizeText = customizeText.Replace("Music", Translation.Get("settings.music"));
		
		targetText.text = customizeText;
	}
	
}
