using android;
using android.app;
using android.os;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DeepLinks
{
    public static string deeplinkProtocol = null;
    //sThe game might need to handle deeplink events after logging in or during the load/startup screen, or when the game is already running
    //Unity manually check for deeplinks when the app has started running or been authorized by the user.  
    //This function should be called when the app is told it is now running or has gained focus after being in the paused state. Call this code in things
    //like the apps focus handler and OnApplicationPause
    public static void ResumeApplication()
    {
        bWaitingToCheckForDeeplinks = true;
    }

    //Unity manually check for deeplinks only when the app has started running or been authorized by the user.  
    //This function should be called when the app is told it is now running or has gained focus after being in the paused state, and after its done setting up
    //to receive or already received callbacks for deep links
    public static void DoDeepPendingDeeplinks()
    {
        // Runs at most once per ResumeApplication call.
        if (bWaitingToCheckForDeeplinks == false) 
        {
            return;
        }

        bWaitingToCheckForDeeplinks = false;

        string deeplinkURL = string.Empty;

        AndroidJavaObject intent = Activity.current.getIntent();
        deeplinkURL = intent.Call<string>("getDataString");

        //Clear out the intent so we don't process it multiple times
        intent.Call<AndroidJavaObject>("putExtra", "DUMMY_VALUE", string.Empty);

        Bundle extras = new Bundle (intent.Call<AndroidJavaObject>("getExtras"));
        if (extras.containsKey ("KEY_TIMESTAMP")) {
            float timestampFromIntent = extras.getFloat ("KEY_TIMESTAMP");
            // An intent stamped at or before the last handled time was already processed on an
            // earlier resume.
            if (timestampFromIntent <= lastDeeplinkTimestamp) {
                //Deeplink is old, do not run again
                return;
            }
        }

        //New deeplink - update the timestamp!
        lastDeeplinkTimestamp = Time.time;
        intent.Call<AndroidJavaObject>("putExtra", "KEY_TIMESTAMP", lastDeeplinkTimestamp);

        if (string.IsNullOrEmpty (deeplinkURL)) {
            return;
        }

		try
		{
			Uri deeplink = new Uri(deeplinkURL);
			// Only the scheme set in deeplinkProtocol is accepted; while it is null every link is
			// dropped.
			if (deeplink.Scheme != deeplinkProtocol) {
				return;
			}

			// Query includes the leading '?', hence Substring(1); a malformed query gives null
			// arguments.
			Dictionary<string, object> args = !string.IsNullOrEmpty(deeplink.Query) ?
				GetQueryArguments (deeplink.Query.Substring(1)) : null;

			//The command in the deeplink comes in as the domain name.  For external URIs, prefix with '//' so it properly finds the hostname
			//i.e. myrecipe://bake?temp=350&mix=true would be Host = 'bake' with Path = '/'.   myrecipe://bake/time would be Host='bake' with path '/time'
			//Note that a//b is the domain a, subdomain b.  'a://b' is incorret, yet some clients still send that though.
			ExecuteDeeplink(deeplink.Host, deeplink.AbsolutePath.Substring(1), args);
		}
		catch (UriFormatException)
		{
		}
    }

    /// <summary>
    /// Splits on '=', '&amp;' and ';' alike and pairs tokens in order, so "a=1&amp;b=2" gives a:1,
    /// b:2; an odd token count returns null and a repeated key throws.
    /// </summary>
    static Dictionary<string, object> GetQueryArguments (string query)
    {
        var args = new Dictionary<string, object> ();

        char[] delimiters = { '=', '&', ';' };
        string[] splitQuery = query.Split (delimiters);
        if (splitQuery.Length % 2 != 0) {
            return null;
        }

        for (var i = 0; i < splitQuery.Length; i += 2) {
            args.Add (splitQuery [i], splitQuery [i+1]);
        }

        return args;
    }
    //Time (in Unity Time.time) that the last deeplink event was sent to Unity
    static float lastDeeplinkTimestamp = -1.0f;

    //Used so we can check for deeplinks only after the OS is running (if app restricts permissions
    static bool bWaitingToCheckForDeeplinks = true;


    static Dictionary<string, Action<string, Dictionary<string, object>>> registeredDeeplinkTypes = new Dictionary<string, Action<string, Dictionary<string, object>>> ();

    public static void ExecuteDeeplink (string command, string pathname = "", Dictionary<string, object> queryArguments = null)
    {
        // Unregistered commands are ignored.
        if (registeredDeeplinkTypes.ContainsKey(command) == false) {
            return;
        }

        registeredDeeplinkTypes [command] (pathname, queryArguments);
    }

    public static void RegisterDeeplinkHandler(string command, Action<string, Dictionary<string, object>> handler)
    {
        // Registering the same command twice throws.
        registeredDeeplinkTypes.Add (command, handler);
    }
}
