/*
 * Wraps Unity's RemoteSettings: Setup subscribes to its update event and forwards each update to
 * onRefresh, and the getters return the remote value or the given default.
 */
using System;
using UnityEngine;

public class CloudSettings
{
	public static Action onRefresh;

	public static void Refresh ()
	{
	}

	public static void Setup ()
	{
		// Each call adds another subscription, so calling Setup twice makes onRefresh run twice
		// per update.
		RemoteSettings.Updated += HandleRemoteUpdate;
	}

	static void HandleRemoteUpdate ()
	{
		if (onRefresh != null) {
			onRefresh ();
		}
	}

	public static int GetInt (string key, int defaultValue)
	{
		return RemoteSettings.GetInt (key, defaultValue);
	}

	public static float GetFloat (string key, float defaultValue)
	{
		return RemoteSettings.GetFloat (key, defaultValue);
	}

	public static string GetString (string key, string defaultValue)
	{
		return RemoteSettings.GetString (key, defaultValue);
	}

	public static bool GetBoolean (string key, bool defaultValue)
	{
		return RemoteSettings.GetBool (key, defaultValue);
	}
}
