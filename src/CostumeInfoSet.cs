/*
 * Holds the ordered list of costume assets and finds costumes by array position or by prefixed id.
 * The shared instance is loaded once from Resources. OnEnable builds the id-to-position lookup and
 * writes each item's index, so GetIndex and the string overloads rely on it having run.
 * GetThemeLocationCostumes filters the list for one theme location, or for costumes past the
 * unlocked themes when the location is negative, and then orders the result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[CreateAssetMenu(fileName="CostumeInfoSet")]
public class CostumeInfoSet : ScriptableObject
{
	
	[TooltipAttribute("The order of this array is important, and defines the corresponding index. (This is used by the saved game.)")]
	public CostumeItemInfo[] data;
	
	public Set[] sets;

	/// <summary>
	/// Maps GetId() strings to array positions. It stays null until OnEnable runs with data
	/// assigned, and a duplicate id keeps the later position.
	/// </summary>
	Dictionary<string,int>indexLookup;
	static CostumeInfoSet _instance;
	public static CostumeInfoSet instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = Resources.Load<CostumeInfoSet>(Global.ResourceRoot + "/CostumeSet");
			}
			return _instance;
		}
	}
	public static string[] cockupArray = new string[]{
        "bk.anita.xmaself1", "bk.anita.frank", "bk.phil.frank", 
        "bk.anita.santa1", "bk.anita.snow1", 
	};

	private void OnEnable()
	{
		// Skips when there is nothing to index or the lookup already exists, so enabling the asset
		// again does not rebuild it.
		if (data == null || indexLookup!=null){ return; }

        Debug.Log("dev--CostumeInfoSet--OnEnabel:" + data.Length);
		indexLookup=new Dictionary<string, int>(data.Length);
		for (int i=0;i<data.Length;i++)
		{
			string id=data[i].GetId ();
			// index is not serialized, so it only holds a value after this loop. It equals the
			// item's position in data, so the third entry gets 2.
			data[i].index=i;
			indexLookup[id]=i;
		}
	}
	public int GetIndex (string id)
	{
		int i;
        if (indexLookup.TryGetValue(id, out i))
        {
            return i;
        }
        else {
            // -1 marks an unknown id, and GetData and GetCostume turn it into null.
            return -1;
        }
	}
	public CostumeItemInfo GetData (int index)
	{
		if (index < 0 || index >= data.Length){ return null; }
		return data[index];
	}
	public CostumeItemInfo GetData (string ID)
	{
		int index = GetIndex (ID);
		return GetData (index);
	}
	public CostumeItemInfo[] GetThemeLocationCostumes (int themeLocation)
	{
		List<CostumeItemInfo> items = new List<CostumeItemInfo>();
		CostumeItemInfo[] themeCostumes;
		if (themeLocation >= 0)
		{
			themeCostumes = Array.FindAll (data, (CostumeItemInfo costume) =>{ return costume.active && costume.set == themeLocation; });
		}
		else
		{
			int lastTheme = ThemeMapDatabase.instance.GetLastTheme ();
			int lastUnlockedTheme = ThemeMapDatabase.instance.GetIndexOfLastUnlockedTheme();
			themeCostumes = Array.FindAll (data, (CostumeItemInfo costume) =>
			{ 
				// For a negative location, keeps costumes that GameData reports as available and
				// whose set is past the last theme or past the last unlocked theme.
				return GameData.GetCostumeAvailable (costume.index) && (costume.set > lastTheme ||  costume.set > lastUnlockedTheme);
			});
		}
		
		// The theme's free costume id goes through the same lookup. A negative location or an
		// unknown id gives -1, and then no free costume is placed first.
		int freeCostumeID = themeLocation < 0 ? -1 : GetIndex (ThemeMapDatabase.instance.content[themeLocation].freeCostumeID);
		
		CostumeItemInfo freeCostume = null;
		if (freeCostumeID > - 1)
		{
			freeCostume = data[freeCostumeID];
		}
		
		CostumeItemInfo[] purchasableCostumes = 
			Array.FindAll (themeCostumes, (CostumeItemInfo data) => 
			{ 
			
				return data.specialAbility == CrashEffect.Effect.None && data != freeCostume;
			});
		CostumeItemInfo[] abilityCostumes = 
			Array.FindAll (themeCostumes, (CostumeItemInfo data) => 
			{ 
			
				return data.specialAbility != CrashEffect.Effect.None && data != freeCostume;
			});
		// The result puts the free costume first, then costumes without a special ability, then
		// those with one. The free costume is left out of both filtered lists so it appears once:
		// free C, plain A and ability B give [C, A, B].
		if (freeCostumeID > - 1)
		{
			items.Add (freeCostume);
		}
		items.AddRange (purchasableCostumes);
		items.AddRange (abilityCostumes);
		
		return items.ToArray ();
	}
	
	public CostumeItemInfo GetCostume(int index)
	{
		if(index < 0 || index >= data.Length){ return null; }
		return data[index];
	}
	
	public CostumeItemInfo GetCostume(string ID)
	{
		int index = GetIndex (ID);
		return GetCostume(index);
	}

	public int GetDriver (int index)
	{
		CostumeItemInfo info = GetData (index);
		if (info == null){ return -1; }
		
		return info.driver;
	}
	

	
	void OnDestroy ()
	{
		// Clears the cached instance only when it is this asset, so the next read of instance
		// loads it again from Resources.
		if (_instance == this)
		{
			_instance = null;
		}
	}
	
	[Serializable]
	public class Set
	{
		[SerializeField]
		private string ID;
		
		public string label
		{
			get
			{
				return Translation.Get (ID);
			}
		}
		public Sprite icon;
	}
}
