/*
 * Checks the screen size every LateUpdate, in edit mode as well. Only when the size changes are
 * portrait objects shown and landscape objects hidden, or the reverse; a square screen counts as
 * landscape.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EnableObjectOnOrientation : MonoBehaviour 
{
	public GameObject[] portraitObjects;
	public GameObject[] landscapeObjects;

	/// <summary>
	/// Starts at zero so the first frame always applies the layout.
	/// </summary>
	Vector2 lastScreenRect = Vector2.zero;

	void LateUpdate()
	{
		Vector2 screenRect = new Vector2( Screen.width, Screen.height );

		if( screenRect != lastScreenRect )
		{
			lastScreenRect = screenRect;
			// For example, 1080x1920 is portrait and 1920x1080 is landscape.
			var isPortrait = screenRect.x < screenRect.y;

			if( portraitObjects != null )
				for( int i = 0 ; i < portraitObjects.Length ; ++i )
					portraitObjects[ i ].SetActive( isPortrait );

			if( landscapeObjects != null )
				for( int i = 0 ; i < landscapeObjects.Length ; ++i )
					landscapeObjects[ i ].SetActive( !isPortrait );
		}
	}
}
