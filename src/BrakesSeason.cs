/*
 * Describes one seasonal event as a Unity asset and turns it into a Season with four callbacks.
 * BuildSeason must run first, since it sets the notification id, dates and linked theme that the
 * callbacks read. Setup and teardown add and remove an optional notification whose tap opens a
 * popup. Start selects the season theme, with extra unlocks for Christmas, and end reverts it.
 * Both save and signal completion once game data is loaded.
 */
using UnityEngine;
using System;
using System.Globalization;


[CreateAssetMenu(fileName="NewSeasonFile")]
public class BrakesSeason : SeasonsObjectBase {

    [Tooltip("Unique name for the season")]
    public string identifier = string.Empty;
    
    [Header("Theme")]
    [Tooltip("The id for the linked theme in the theme list. Empty Means none")]
    public string locationForSeasonId = string.Empty;
    [Tooltip("The id for the theme to override. Empty Means none")]
    public string locationToOverrideId = string.Empty;
    [Tooltip("Should we set our theme as the default theme?")]
    public bool setThemeAsDefault = true;

    [Header("Notification")]
    [Tooltip("Prefix with \"t9n:\" to use the translation table")]
    public string notificationTitle = string.Empty;
    [Tooltip("Prefix with \"t9n:\" to use the translation table")]
    public string notificationBody = string.Empty;
    [Tooltip("Prefix with \"res:\" to use resources folder")]
    public string notificationIcon = string.Empty;
    [Tooltip("is the icon an SDF?")]
    public bool notificationIconSdf = true;
    public Color notificationColor = Color.black;
    
    public DateTime startDateObj;
    [Tooltip("dd-mm-yy format")]
    public string startDate;  
	
    public DateTime endDateObj;
    [Tooltip("dd-mm-yy format")]
    public string endDate;
	
    public bool usingGifts;
    [Tooltip("This will make the season always finished/over")]
    public bool stomped;
    [Tooltip("This will make the season start date always in the past")]
    public bool earlyStart;
    
    [NonSerialized]
    public BrakesThemeInfo themeForSeason;

    private bool usingNotification;
    private string NOTIFICATION_ID;
    public const string NOTIFICATION_SUFFIX = "_NOTIFICATION";
    private const int SANTA_M = 61;
    private const int SANTA_F = 62;
    private const int CHRISTMAS_VEHICLE = 44;

    public override void BuildSeason() {
		NOTIFICATION_ID = identifier + NOTIFICATION_SUFFIX;
		// All three texts are required; leaving any one empty turns the notification off in both
		// setup and teardown.
		usingNotification = !string.IsNullOrEmpty(notificationTitle) &&
			!string.IsNullOrEmpty(notificationBody) &&
			!string.IsNullOrEmpty(notificationIcon);

		// Dates and theme must be resolved before the Season is built and the callbacks run.
		BuildDateTimes();
		BuildLocations();

		// With earlyStart, a future start is replaced by the current time so the season begins
		// now; a past start is kept as is.
		season = new Season(identifier,
			(earlyStart && (startDateObj > DateTime.Now)) ? DateTime.Now : startDateObj, 
			endDateObj,
			usingGifts,
			StartSeason,
			EndSeason,
			SetupSeason,
			TeardownSeason);
    }
    private void SetupSeason() {
	    if (usingNotification)
	    {
		    DraranorMessages.Notification n = new DraranorMessages.Notification();
		    n.id = NOTIFICATION_ID;
		    n.title = notificationTitle;
		    Debug.Log ("dev--BrakesSeason-SetupSeason=="+n.title);
		    n.sub = "t9n:notification.expand";
		    n.icon.url = notificationIcon;
		    n.icon.sdf = notificationIconSdf;
		    n.icon.color = notificationColor;
		    n.persist = false;
		    n.onTap = delegate() {
			    DraranorMessages.Popup p = new DraranorMessages.Popup();
			    p.head = notificationTitle;
			    // For these two keys the four-character "t9n:" prefix is stripped and the key is
			    // formatted with the translated theme name; any other body passes through
			    // unchanged.
			    if (notificationBody == "t9n:common.newthemeforseason" ||
			        notificationBody == "t9n:common.newthemeforever")
			    {
				    p.body = Translation.Format(notificationBody.Substring(4), Translation.Get(themeForSeason.themeUIname));
			    }
			    else
			    {
				    p.body = notificationBody;
			    }
			    p.icon.url = notificationIcon;
			    p.icon.sdf = notificationIconSdf;
			    p.icon.color = notificationColor;
			    // With a linked theme the popup gets a show-me button before okay; otherwise it
			    // has only okay.
			    if (themeForSeason != null)
			    {
				    DraranorMessages.Popup.ButtonInfo bi = new DraranorMessages.Popup.ButtonInfo();
				    bi.label = "t9n:popup.showme";
				    bi.action = delegate {
				    };

				    p.buttons = new DraranorMessages.Popup.ButtonInfo[] {
					    bi,
					    new DraranorMessages.Popup.ButtonInfo() { label="t9n:popup.okay", action=null }
				    };
			    }
			    else
			    {
				    p.buttons = new DraranorMessages.Popup.ButtonInfo[] {
					    new DraranorMessages.Popup.ButtonInfo() { label="t9n:popup.okay", action=null }
				    };
			    }
			    DraranorMessages.ShowPopup(p);
		    };
		    
		    DraranorMessages.AddNotification(n);
	    }
    }
    private void TeardownSeason() {
	    if (usingNotification)
	    {
		    DraranorMessages.RemoveNotification(NOTIFICATION_ID);
	    }
    }
    private void StartSeason(Action onComplete)
    {
	    // Declared before assignment so the delegate can refer to itself and unsubscribe.
	    Action onGameLoaded = null;
	    onGameLoaded = delegate()
	    {
		    bool hasPurchased = false;
		    if (themeForSeason != null && setThemeAsDefault && !hasPurchased)
		    {
			    // Index of the season theme, matched by reference in the shared theme list; -1
			    // when it is not there.
			    int index = Array.FindIndex (ThemeInfoSet.instance.data, delegate (ThemeInfo data) {
				    return (data == themeForSeason);
			    });

			    ThemeInfo.SetThemePreference (index);
			    ThemeInfo.SetTheme (index);

				// Only the season whose identifier matches "Christmas" unlocks and equips the
				// SANTA_M or SANTA_F costume and the CHRISTMAS_VEHICLE.
				if (DraranorString.Compare(identifier, "Christmas"))
				{
					// unlock Santa
					GameData.SetCostumeUnlocked (SANTA_M);
					GameData.SetCostumeUnlocked (SANTA_F);
					GameData.SetVehicleUnlocked (CHRISTMAS_VEHICLE);
					if (!hasPurchased) {
						if (GameData.GetDriver () == 0) {
							GameData.SetCostume (0, 61);
						}
						if (GameData.GetDriver () == 1) {
							GameData.SetCostume (1, 62);
						}
						GameData.SetVehicle (44);
					}
				}
		    }
		    
		    // Saves the theme and unlock changes before signalling completion.
		    Seasons.SaveGame();
		    
		    if (onComplete != null) {
			    onComplete();
		    }

			// Unsubscribing keeps it to one run; after a direct call the removal does nothing.
			GameData.gameLoaded -= onGameLoaded;
	    };
	    // Runs now if game data is ready, otherwise waits for the gameLoaded event.
	    if (GameData.IsLoaded ()) {
		    onGameLoaded.Invoke ();
	    } 
	    else {
		    GameData.gameLoaded += onGameLoaded;
	    }
    }
    private void EndSeason(Action onComplete)
    {
	    if (setThemeAsDefault && themeForSeason != null)
		{
			int index = Array.FindIndex (ThemeInfoSet.instance.data, delegate (ThemeInfo data) {
				return (data == themeForSeason);
			});
			
		    // Reverts only if the player still prefers the season theme: with the season theme at
		    // index 5, a preference of 5 resets to 0, while 2 is left alone.
		    if (ThemeInfo.GetThemePreference() == index)
		    {
			    index = 0; // default theme

			    ThemeInfo.SetThemePreference (index);
			    ThemeInfo.SetTheme (index);

				if (DraranorString.Compare(identifier, "Christmas"))
				{
				    // Revert to default
				    if (GameData.GetDriver () == 0 && GameData.GetCostume (0) == SANTA_M) {
					    GameData.SetCostume (0, 0);
				    }
				    if (GameData.GetDriver () == 1 && GameData.GetCostume (1) == SANTA_F) {
					    GameData.SetCostume (1, 1);
				    }
				    // Revert only if we were using it in the first place
				    if (GameData.GetVehicle () == CHRISTMAS_VEHICLE) {
					    GameData.SetVehicle (0);
				    }
				}
		    }
	    }
	    
	    Action onGameLoaded = null;
	    onGameLoaded = delegate()
	    {
		    Seasons.SaveGame();
		    
		    if (onComplete != null) {
			    onComplete();
		    }

			GameData.gameLoaded -= onGameLoaded;
	    };
	    if (GameData.IsLoaded ()) {
		    onGameLoaded.Invoke ();
	    } 
	    else {
		    GameData.gameLoaded += onGameLoaded;
	    }
    }
    /// <summary>
    /// Finds the first theme whose themeUIname matches locationForSeasonId; with no match
    /// themeForSeason becomes null, and with an empty id it is left unchanged.
    /// </summary>
    private void BuildLocations()
    {
	    if (!string.IsNullOrEmpty(locationForSeasonId)) {
		    themeForSeason = Array.Find(ThemeInfoSet.instance.data, delegate (ThemeInfo t)
		    {
			    var bt = (t as BrakesThemeInfo);
			    return DraranorString.Compare(bt.themeUIname, locationForSeasonId);
		    }) as BrakesThemeInfo;
	    }
    }
    private void BuildDateTimes()
    {
	    // en-AU reads dates day first, matching the dd-mm-yy fields; text it cannot parse makes
	    // DateTime.Parse throw FormatException.
	    CultureInfo ci = CultureInfo.CreateSpecificCulture("en-AU");

		if (stomped) {
			// A fixed past start and an end one day later, so the season is already over.
			startDateObj = new DateTime (2016, 1, 1);
			endDateObj = new DateTime (2016, 1, 2);
		} 
		else {
			if (!string.IsNullOrEmpty (startDate)) {
				startDateObj = DateTime.Parse (startDate, ci);
			}

			if (!string.IsNullOrEmpty (endDate)) {
				endDateObj = DateTime.Parse (endDate, ci);
			}
		}
    }
}
