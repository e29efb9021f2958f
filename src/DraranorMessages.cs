/*
 * Fetches message files named in cloud settings, filters each by app version and platform, and
 * turns every payload entry into actions that add notifications, show popups, add banners, open
 * links or run deeplinks. GetMessagesFromServer asks CloudConfig for the current config and
 * downloads each "<key>.json" under the messages folder through a DownloadCache. It hands each
 * parsed Message to ProcessMessage, which invokes the message's actions. Action maps a type key to
 * a static handler in a lazily built lookup table. Handlers parse their data into a Notification,
 * Popup or Banner and store it in static dictionaries keyed by id, while the static events tell
 * listeners about additions, removals and popups.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

using MiniJSON;

public class DraranorMessages
{
	/// <summary>
	/// Keyed by Notification.id and created by the first AddNotification, so until then the getters
	/// return null or 0.
	/// </summary>
	static private Dictionary<string, Notification> notifications;

	static public event Action<Notification> notificationAdded;
	static public event System.Action notificationRemoved;
	static public event Action<Popup> showPopup;

	/// <summary>
	/// Accepts "RRGGBB" or "RRGGBBAA", optionally prefixed "0x"; the length after stripping the
	/// prefix decides whether the last byte is alpha. Example: "FF8000" gives r=1, g=128/255≈0.502,
	/// b=0, a=1. Any other length is read as RGB from the low 24 bits, and null or non-hex text
	/// falls into the catch and returns white.
	/// </summary>
	static public Color GetColorFromHex(string txt)
	{
		Color c = Color.white;
		try
		{
			if(DraranorString.StartsWith(txt, "0x")) txt = txt.Substring(2);
			int code = int.Parse(txt, System.Globalization.NumberStyles.HexNumber);
			if(txt.Length==8)
			{
				c.r = ((code>>24)&0xff)/255.0f;
				c.g = ((code>>16)&0xff)/255.0f;
				c.b = ((code>> 8)&0xff)/255.0f;
				c.a = ((code>> 0)&0xff)/255.0f;
			}
			else
			{
				c.r = ((code>>16)&0xff)/255.0f;
				c.g = ((code>> 8)&0xff)/255.0f;
				c.b = ((code>> 0)&0xff)/255.0f;
				c.a = 1.0f;
			}
		}
		catch{}
		return c;
	}

	/// <summary>
	/// Returns a copied array, so callers may remove notifications while looping over it. With
	/// prioritize the comparer negates CompareTo, so VeryHigh comes first; Array.Sort is not
	/// stable, so equal priorities can come in any order. Returns null, not an empty array, before
	/// the first add.
	/// </summary>
	public static Notification[] GetNotifications(bool prioritize = false)
	{
		if (notifications==null) return null;

		Notification[] nn = new Notification[notifications.Count];
		notifications.Values.CopyTo(nn, 0);
		if (prioritize) Array.Sort(nn, delegate(Notification o1, Notification o2) { return -o1.priority.CompareTo(o2.priority); });
		return nn;
	}

	public static int GetNotificationsCount()
	{
		return notifications == null ? 0 : notifications.Count;
	}

	/// <summary>
	/// A note whose id is already stored replaces the old one and still raises notificationAdded;
	/// the replaced note's OnRemove is not called.
	/// </summary>
	public static void AddNotification(Notification note)
	{
		if (notifications==null) notifications = new Dictionary<string, Notification>();
		notifications[note.id] = note;

		if (notificationAdded!=null) notificationAdded(note);
	}

	/// <summary>
	/// OnRemove runs before the entry is removed, so its handlers still find the note here. Unknown
	/// ids and an uncreated dictionary are ignored.
	/// </summary>
	public static void RemoveNotification(string id)
	{
		Notification note;
		if (notifications!=null && notifications.TryGetValue(id, out note))
		{
			note.OnRemove();
			notifications.Remove(id);
			if (notificationRemoved!=null) notificationRemoved();
		}
	}

	/// <summary>
	/// Once the dictionary exists, an unknown id throws KeyNotFoundException from the indexer,
	/// unlike RemoveNotification.
	/// </summary>
	public static Notification GetNotification(string id)
	{
		return notifications==null ? null : notifications[id];
	}

	/// <summary>
	/// With no subscriber the popup is dropped.
	/// </summary>
	public static void ShowPopup(Popup popup)
	{
		if (showPopup!=null) showPopup(popup);
	}

	/// <summary>
	/// Keyed by Banner.id; a later banner with the same id replaces the earlier one, and no event
	/// is raised.
	/// </summary>
	static private Dictionary<string, Banner> banners;

	public static Banner[] GetBanners()
	{
		if (banners==null) return null;

		Banner[] bb = new Banner[banners.Count];
		banners.Values.CopyTo(bb, 0);
		return bb;
	}

	public static void AddBanner(Banner note)
	{
		if (banners==null) banners = new Dictionary<string, Banner>();
		banners[note.id] = note;
	}

	/// <summary>
	/// Created on the first config callback in GetMessagesFromServer with maxCachedFileCount -1.
	/// </summary>
	static public DownloadCache cache;

	public class Notification
	{
		public enum Priority
		{
			VeryLow,
			Low,
			Normal,
			High,
			VeryHigh
		}

		public string				id;
		public System.Action		onTap;
		public System.Action		onDismiss;
		public event System.Action	onRemove;
		public event System.Action	onUpdate;
		public bool					autoCancel;
		public bool					persist;
		public string				title;
		public string				sub;
		public ImageInfo			icon;
		/// <summary>
		/// Parse never sets this, so only code can give a note another priority.
		/// </summary>
		public Priority				priority = Priority.Normal;

		/// <summary>
		/// Any exception while deserializing or parsing, such as a missing "id" key, yields false;
		/// fields assigned before the failure keep their values.
		/// </summary>
		public bool Parse(string json)
		{
			try{ return Parse(MiniJSON.Json.Deserialize(json) as Dictionary<string, object>); }
			catch{}
			return false;
		}

		public bool Parse(Dictionary<string, object> dict)
		{
			if (dict==null) return false;

			// The indexer throws when "id" is absent; a missing or empty id rejects the note.
			id = dict["id"] as string;
			if (string.IsNullOrEmpty(id)) return false;

			object val;
			if (dict.TryGetValue("title", out val)) title = val as string;
			if (dict.TryGetValue("subtitle", out val)) sub = val as string;
			// icon is a struct field, so Parse updates it in place.
			if (dict.TryGetValue("image", out val)) icon.Parse(val);

			// Callbacks are set only when the value's runtime type is exactly Dictionary<string,
			// object>; the Action built from it is bound through its Invoke.
			if (dict.TryGetValue("onTap", out val)) if (val.GetType()==typeof(Dictionary<string, object>)) onTap = new Action(val as Dictionary<string, object>).Invoke;
			if (dict.TryGetValue("onDismiss", out val)) if (val.GetType()==typeof(Dictionary<string, object>)) onDismiss = new Action(val as Dictionary<string, object>).Invoke;

			// Presence of the key alone sets the flag, so "autoCancel": false still gives true.
			autoCancel = dict.ContainsKey("autoCancel");
			persist = dict.ContainsKey("persist");

			return true;
		}

		public void OnRemove() 	{ if (onRemove!=null) onRemove(); }
		public void OnUpdate() 	{ if (onUpdate!=null) onUpdate(); }
		public string GetTitle(){ return Translation.Str(title); }
		public string GetSubTitle(){ return Translation.Str(sub); }
	}

	public struct ImageInfo
	{
		public string	url;		// url of the image
		public bool		sdf;		// use sdf-material
		public Color	color;		// modulate with color

		public ImageInfo(string url) 						: this(url, false) { }
		public ImageInfo(string url, bool sdf) 				{ this.url = url; this.sdf = sdf; this.color = Color.white; }
		public ImageInfo(string url, bool sdf, Color color) { this.url = url; this.sdf = sdf; this.color = color; }

		/// <summary>
		/// A non-dictionary argument leaves every field unchanged. A missing "url" keeps the old
		/// url, "sdf" is true only when present and boolean true (a non-boolean value throws on the
		/// cast), and color falls back to white unless a string is given.
		/// </summary>
		public void Parse(object obj)
		{
			const bool def = true;
			Dictionary<string, object> dict = obj as Dictionary<string, object>;
			if (dict==null) return;
			object val;
			if (dict.TryGetValue("url", out val)) url = val as string;
			sdf = dict.TryGetValue("sdf", out val) && (bool)val==def;
			if (dict.TryGetValue("color", out val) && val.GetType()==typeof(string)) color = GetColorFromHex((string)val);
			else color = Color.white;
		}
	}

	/// <summary>
	/// Separate cache for images, kept to at most 100 cached files.
	/// </summary>
	public static DownloadCache imageCache = new DownloadCache("images", maxCachedFileCount:100);

	public class Popup
	{
		public string head;
		public string body;
		public ImageInfo icon;
		public ButtonInfo[] buttons;
		public int defaultBtn;
		public System.Action onAbort;
		public System.Action onClose;

		public bool Parse(string json)
		{
			// Any exception during deserializing or parsing returns false.
			try{ return Parse(MiniJSON.Json.Deserialize(json) as Dictionary<string, object>); }
			catch{}
			return false;
		}

		//  head - body - { label - action, label - action, ... } - default - image - onAbort - onClose
		public bool Parse(Dictionary<string, object> dict)
		{
			if (dict==null) return false;

			object val;	 
			if (dict.TryGetValue("header", out val)) head = val as string;
			if (dict.TryGetValue("body", out val)) body = val as string;
			if (dict.TryGetValue("image", out val)) icon.Parse(val);

			// Only an exact List<object> is read; an entry that is not a dictionary keeps a bare
			// ButtonInfo with a null label and the all-zero default Color, since continue skips
			// the color step.
			if (dict.TryGetValue("buttons", out val) && val.GetType()==typeof(List<object>))
			{
				List<object> btns = val as List<object>;
				buttons = new ButtonInfo[btns.Count];
				for (int i=0; i<btns.Count; ++i)
				{
					buttons[i] = new ButtonInfo();
					Dictionary<string, object> btn = btns[i] as Dictionary<string, object>;
					if (btn==null) continue;
					if (btn.TryGetValue("label", out val)) buttons[i].label = val as string;
					if (btn.TryGetValue("action", out val) && val!=null && val.GetType()==typeof(Dictionary<string, object>)) buttons[i].action = new Action(val as Dictionary<string, object>).Invoke;
					if (btn.TryGetValue("color", out val) && val.GetType()==typeof(string)) buttons[i].color = GetColorFromHex((string)val);
					else buttons[i].color = Color.white;
				}
			}

			// -1 stands for no default button when the key is absent; Convert.ToInt32 accepts
			// whatever numeric type the deserializer produced.
			defaultBtn = -1;
			if (dict.TryGetValue("defaultBtn", out val)) defaultBtn = Convert.ToInt32(val);

			if (dict.TryGetValue("onAbort", out val)) if (val.GetType()==typeof(Dictionary<string, object>)) onAbort = new Action(val as Dictionary<string, object>).Invoke;
			if (dict.TryGetValue("onClose", out val)) if (val.GetType()==typeof(Dictionary<string, object>)) onClose = new Action(val as Dictionary<string, object>).Invoke;

			return true;
		}

		public string GetHead()					{ return Translation.Str(head); }
		public string GetBody()					{ return Translation.Str(body); }
		/// <summary>
		/// Throws if buttons is null or i is out of range.
		/// </summary>
		public string GetButtonLabel(int i)		{ return Translation.Str(buttons[i].label); }

		public class ButtonInfo
		{
			public string 		label;
			public System.Action action;
			public Color		color;

			/// <summary>
			/// hasImage is set only by the image constructors; constructors without a color leave
			/// the all-zero default Color.
			/// </summary>
			public ImageInfo	image;
			public bool			hasImage;

			public ButtonInfo() 										{ }
			public ButtonInfo(string label) 							{ this.label = label; }
			public ButtonInfo(string label, System.Action action) 		{ this.label = label; this.action = action; }
			public ButtonInfo(string label, System.Action action, Color color) { this.label = label; this.action = action; this.color = color; }

			public ButtonInfo(ImageInfo image) 							{ this.image = image; hasImage = true; }
			public ButtonInfo(ImageInfo image, System.Action action) 	{ this.image = image; this.action = action; hasImage = true; }
			public ButtonInfo(ImageInfo image, System.Action action, Color color) { this.image = image; this.action = action; this.color = color; hasImage = true; }
		}
	}


	public class Banner
	{
		public string 					id;
		public string 					template;
		public Dictionary<string, object> data;

		/// <summary>
		/// Filled by Parse with Add, so parsing the same instance twice with the same keys throws
		/// ArgumentException.
		/// </summary>
		public Dictionary<string, ImageInfo> 	images = new Dictionary<string, ImageInfo>(1);
		public Dictionary<string, Color>		colors = new Dictionary<string, Color>(2);

		public System.Action			action;
	
	    // id - type - content - [action] - images - [colors]
	    public bool Parse(Dictionary<string, object> dict)
	    {
			if (dict==null) return false;

			// Missing "id" or "template" keys throw KeyNotFoundException here, since this overload
			// has no try.
			id = dict["id"] as string;
			template = dict["template"] as string;

			if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(template)) return false;

			// Keeps a reference to the whole source dictionary, not a copy.
			data = dict;
			object obj;

			if (data.TryGetValue("onTap", out obj)) if (obj!=null && obj.GetType()==typeof(Dictionary<string, object>)) action = new Action(obj as Dictionary<string, object>).Invoke;
			
			if (data.TryGetValue("images", out obj))
			{ 
				Dictionary<string, object> dictObj = obj as Dictionary<string, object>; 
				if (dictObj!=null) foreach(KeyValuePair<string, object> pair in dictObj)
				{
					ImageInfo info = new ImageInfo();
					info.Parse(pair.Value);
					images.Add(pair.Key, info);
				} 
			}
			
			if (data.TryGetValue("colors", out obj))
			{
				Dictionary<string, object> dictObj = obj as Dictionary<string, object>; 
				if (dictObj!=null) foreach(KeyValuePair<string, object> pair in dictObj)
				{
					// A value that is not a string reaches GetColorFromHex as null and becomes
					// white.
					Color color = GetColorFromHex(pair.Value as string);
					colors.Add(pair.Key, color);
				} 
			}

			return true;
	    }
    }

	public class Action
	{
		public Dictionary<string, object> data;

		private Action<Action> actionDelegate;

		/// <summary>
		/// Shared by every Action and built on first use; Add throws ArgumentException for a key
		/// already present, built-in keys included.
		/// </summary>
		private static Dictionary<string, Action<Action>> delegateLookup;

		private static void EnsureDelegatesInit()
		{
			if(delegateLookup != null)
			{
				return;
			}
			delegateLookup = new Dictionary<string, Action<Action>>();
			delegateLookup.Add("Link", OpenLink);
			delegateLookup.Add("Deeplink", Deeplink);
			delegateLookup.Add("Notification", AddNotification);
			delegateLookup.Add("Popup", ShowPopup);
			delegateLookup.Add("Banner", AddBanner);
		}

		private static void OpenLink(Action sender)
		{
			object value;
			// "url-android" takes precedence over "url"; with neither key nothing opens.
			if(sender.data.TryGetValue("url-android", out value))
			{
				Application.OpenURL(value as string);
			}
			else if(sender.data.TryGetValue("url", out value))
			{
				Application.OpenURL(value as string);
			}
		}

		private static void Deeplink(Action sender)
		{
			object value;
			if (sender.data.TryGetValue("command", out value))
			{
				string command = value as string;
				// path defaults to an empty string and args stays null when absent or not a
				// dictionary.
				Dictionary<string, object> args = null;
				string path = string.Empty;
				if (sender.data.TryGetValue("path", out value))
				{
					path = value as string;
				}
				if (sender.data.TryGetValue("args", out value))
				{
					args = value as Dictionary<string, object>;
				}
				DeepLinks.ExecuteDeeplink(command, path, args);
			}
		}

		private static void AddNotification(Action sender)
		{
			Notification note = new Notification();
			if(note.Parse(sender.data))
			{
				DraranorMessages.AddNotification(note);
			}
		}

		private static void RemoveNotification(Action sender)
		{
			string id = sender.data["id"] as string;
			DraranorMessages.RemoveNotification(id);
		}

		private static void ShowPopup(Action sender)
		{
			// Skips parsing entirely when nothing listens.
			if (showPopup==null) return;

			Popup popup = new Popup();
			if (popup.Parse(sender.data))
			{
				showPopup(popup);
			}
		}

		private static void AddBanner(Action sender)
		{
			DraranorMessages.Banner banner = new DraranorMessages.Banner();
			if (banner.Parse(sender.data))
			{
				DraranorMessages.AddBanner(banner);
			}
		}

		public static void AddActionDelegate(string key, Action<Action> actionDelegate)
		{
			EnsureDelegatesInit();
			delegateLookup.Add(key, actionDelegate);
		}


		/// <summary>
		/// Calls Init for each pair, so with several keys only the pair enumerated last keeps its
		/// type and data. Example: {"Popup": {...}} binds the popup handler with the inner
		/// dictionary as data; an empty dictionary leaves no handler, so Invoke does nothing.
		/// </summary>
		public Action(Dictionary<string, object> dict)
		{
			foreach (KeyValuePair<string, object> pair in dict)
			{
				Init(pair.Key, pair.Value as Dictionary<string, object>);
			}
		}

		public Action(string type, Dictionary<string, object> dict)
		{
			Init(type, dict);
		}

		void Init(string type, Dictionary<string, object> dict)
		{
			data = dict;
			EnsureDelegatesInit();
			// An unknown type leaves actionDelegate null, which makes Invoke a no-op.
			if(!delegateLookup.TryGetValue(type, out actionDelegate)) 
			{ 
			}
		}

		public void Invoke()
		{
			if (actionDelegate!=null) actionDelegate(this);
		}

		/// <summary>
		/// Builds one Action per key, so a message {"Notification": {...}, "Popup": {...}} yields
		/// two actions run in enumeration order.
		/// </summary>
		public static Action[] ParseArray(Dictionary<string, object> items)
		{
			Action[] actions = new Action[items.Count];
			int i = 0;
			foreach (KeyValuePair<string, object> pair in items)
				actions[i++] = new Action(pair.Key, pair.Value as Dictionary<string, object>);
			return actions;
		}
	}

	public class Message
	{
		Action[] actions;
	    public Dictionary<string, object> data;

		public void InvokeActions()
	    {
			if (actions!=null)
			{
				foreach (Action a in actions) a.Invoke();
			}
	    }

	    public static Message Parse(string js)
	    {
			return Parse(Json.Deserialize(js) as Dictionary<string, object>);
		}

		public static Message Parse(Dictionary<string, object> dict)
	    {
			Message msg = new Message();
			msg.data = dict;
			msg.actions = Action.ParseArray(dict);
			return msg;
		}

		public static Message[] ParseArray(List<object> jsonArray)
		{
			if (jsonArray==null) return null;
						
			Message[] messages = new Message[jsonArray.Count];
			for (int i=0; i<jsonArray.Count; ++i)
			{
				messages[i] = Parse(jsonArray[i] as Dictionary<string, object>);
			}
			return messages;
		}
	}

	private static void ProcessMessage(Message msg)
	{
		msg.InvokeActions();
	}

	public static void GetMessagesFromServer()
	{
		// Does nothing when the config or its messages folder is missing.
		Action<CloudConfig> callback = delegate(CloudConfig config)
		{
			if (config == null || string.IsNullOrEmpty(config.messagesFolderUri)) return;

			if (cache == null) cache = new DownloadCache("messages", maxCachedFileCount:-1);
			string baseUri = config.messagesFolderUri;

			// Comma-separated keys, "default" when the setting is absent; "a, b" fetches
			// base/a.json and base/b.json after trimming.
			string[] keys = CloudSettings.GetString("messages", "default").Split(',');
			
			for (int i=0; i<keys.Length; ++i)
			{
				string uri = baseUri + '/' + keys[i].Trim() + ".json";

				cache.FetchText(uri, delegate(string txt)
				{
					if (string.IsNullOrEmpty(txt)) return;

					Dictionary<string, object> msges = MiniJSON.Json.Deserialize(txt) as Dictionary<string, object>;
					if (msges==null) return;

					// System.Version needs at least major.minor, so version strings with a single
					// number throw.
					System.Version version = new System.Version(Application.version);
					
				// check version bounds
					object val;
					// Bounds are inclusive: a version equal to the minimum or maximum passes.
					if (msges.TryGetValue("minimum-version", out val) && val!=null)
					{
						System.Version minVersion = new System.Version(val as string);
						if (version < minVersion) return;
					}
					if (msges.TryGetValue("maximum-version", out val) && val!=null)
					{
						System.Version maxVersion = new System.Version(val as string);
						if (version > maxVersion) return;
					}

					// check platform
					if (msges.TryGetValue("platforms", out val) && val!=null)
					{
						var platforms = (val as string).Split(',');
						
						// j reaches platforms.Length only when "android" is not listed, which
						// skips the file; without a "platforms" key every platform is accepted.
						int j=0;
						for (j=0; j<platforms.Length; ++j)
						{
							var p = platforms[j].Trim().ToLower();
							if (p=="android") break;
						}
						
						if (j==platforms.Length) return;
					}

				// parse messages
					if (msges.TryGetValue("payload", out val) && val!=null)
					{
						// A payload that is not a List<object> becomes null here and nothing is
						// processed.
						Message[] messages = Message.ParseArray(val as List<object>);
						if (messages!=null) foreach (var msg in messages)
						{
							if (msg==null) continue;
							ProcessMessage(msg);
						}
					}
				});
			}
		};

// get configuration for our host
		CloudConfig.GetCurrent(callback);
	}
}
