using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// This script is responsible for notifying the rest of the game about the mouse/touch event, 
/// so the event would trigger the designed logic in the rest of the game.
/// </summary>

public class TimeControlButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
	/// <summary>
	/// Static events are shared by every button instance, so listeners subscribe once for all slow
	/// or fast buttons.
	/// </summary>
	public delegate void SlowButtonDown();
	public static event SlowButtonDown onSlowButtonDown;

	public delegate void SlowButtonUp();
	public static event SlowButtonUp onSlowButtonUp;

	public delegate void FastButtonDown();
	public static event FastButtonDown onFastButtonDown;

	public delegate void FastButtonUp();
	public static event FastButtonUp onFastButtonUp;

	public enum Direction {Slow, Fast};
	public Direction direction;

	bool buttonDown = false;

	public void OnPointerDown( PointerEventData eventData ) {
		if ( direction == Direction.Slow ){
			if (onSlowButtonDown != null){
				onSlowButtonDown();
			}
			
		} else if ( direction == Direction.Fast ){
			if (onFastButtonDown != null){
				onFastButtonDown();
			}
		}
		// Tracks a press so that disabling mid-hold can still raise the matching up event.
		buttonDown = true;
	}

	public void OnPointerUp( PointerEventData eventData ) {
		if ( direction == Direction.Slow ){
			if (onSlowButtonUp != null){
				onSlowButtonUp();
			}
			
		} else if ( direction == Direction.Fast ){
			if (onFastButtonUp != null){
				onFastButtonUp();
			}
		}
		buttonDown = false;
	}

	/// <summary>
	/// Disabling while held never delivers a pointer-up, so the matching up event is raised here;
	/// otherwise listeners would stay in the slowed or sped-up state.
	/// </summary>
	void OnDisable() {
		if(buttonDown) {
			if ( direction == Direction.Slow ){
				if (onSlowButtonUp != null){
					onSlowButtonUp();
				}
			} else if ( direction == Direction.Fast ){
				if (onFastButtonUp != null){
					onFastButtonUp();
				}
			}
			buttonDown = false;
		}
	}
}
