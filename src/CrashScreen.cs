/*
 * Drives the post-crash overlay: an end button leading to the end screen, a hidden screenshot
 * button, and gamepad input. Each frame, Back ends the crash view unless a popup is open, and the
 * screenshot button enters screenshot mode while a camera manager exists. With a gamepad, the
 * selected time-control button turns Action presses and releases into slow or fast calls on
 * TimeScaleController.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CrashScreen : MonoBehaviour {

	private Button endButton;
	private Button screenshotButton;
	
	void Awake(){
		Transform trans = transform;
		
		endButton = trans.Find("EndButton").GetComponent<Button>();
		endButton.onClick.AddListener(OnEndClicked);

		// Starts at zero scale and inactive, so it can be neither seen nor clicked until something
		// else shows it.
		screenshotButton = transform.Find("Screenshot").GetComponent<Button>();
		screenshotButton.transform.localScale = Vector3.zero;
		screenshotButton.onClick.AddListener (
			() => {
			Debug.Log("dbg--CrashScreen--screenshot");
			GameManager.instance.ScreenshotMode();
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		}
		);
		screenshotButton.gameObject.SetActive(false);
	}
	
	void OnEnable(){
		EnableInteraction(true);
		Gamepad.SetFirstButtonForNavigation(endButton);
	}
	
	private void EnableInteraction(bool enable){
		endButton.interactable = enable;
		screenshotButton.interactable = enable;
	}
	
	/// <summary>
	/// Locks both buttons first so further presses during the move to the end screen do nothing.
	/// </summary>
	void OnEndClicked(){
		EnableInteraction(false);
		HUDManager.instance.GoToEndScreen();
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
	}

	void  Update (){
		
		if(!PopupDialog.anInstanceIsActive && Gamepad.GetButtonDown(Gamepad.Button.BACK)){
			OnEndClicked ();
		}
		
		if(Gamepad.GetButtonDown(Gamepad.Button.SCREENSHOT) && CameraManager.instance != null){
			Debug.Log("dbg--CrashScreen--Escape");
			GameManager.instance.ScreenshotMode();
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			
		}
		
		if(Gamepad.UsingGamepad() && EventSystem.current.currentSelectedGameObject != null){
			TimeControlButton button = EventSystem.current.currentSelectedGameObject.GetComponent<TimeControlButton>();
			
			
			
			if(button != null){
				
				if(Gamepad.GetButtonDown(Gamepad.Button.ACTION)){
					Debug.Log("dbg--CrashScreen--Escape--ACTION=="+Gamepad.Button.ACTION);
					if(button.direction == TimeControlButton.Direction.Slow){
						TimeScaleController.instance.SlowButtonDown();
					}
					if(button.direction == TimeControlButton.Direction.Fast){
						TimeScaleController.instance.FastButtonDown();
					}
					
				}
				if(Gamepad.GetButtonUp(Gamepad.Button.ACTION)){
					if(button.direction == TimeControlButton.Direction.Slow){
						TimeScaleController.instance.SlowButtonUp();
					}
					if(button.direction == TimeControlButton.Direction.Fast){
						TimeScaleController.instance.FastButtonUp();
					}
					
					
				}
				
				// While a slow button is selected, fast is released every frame, and the reverse,
				// so only the selected direction can stay held.
				if(button.direction == TimeControlButton.Direction.Slow){
					TimeScaleController.instance.FastButtonUp();
				}
				
				if(button.direction == TimeControlButton.Direction.Fast){
					TimeScaleController.instance.SlowButtonUp();
				}
				
				
				
			}else{
				// Selecting anything other than a time-control button releases both directions.
				TimeScaleController.instance.SlowButtonUp();
				TimeScaleController.instance.FastButtonUp();
			}
		}
		
		
	}
}
