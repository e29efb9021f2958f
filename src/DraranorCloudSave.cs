using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

using UnityEngine.SocialPlatforms;

public class DraranorCloudSave : MonoBehaviour
{
	private static bool bSignInNag = true;

	// the maximum number of times to nag the user
	private static int MaxSignInNags		{ get { return CloudSettings.GetInt("cloudsave-nagcount", 2); } }
	
	public static bool active			{ get; private set; }

	// files init dictionaries
	static Dictionary<string, System.Action<byte[][]>> fileLoaders;
	static Dictionary<string, ISavedGameMetadata> gpgsFiles;

	private static System.Action<bool> OnSigninAction;

	public static void Create()
	{
		// instantiate the behavior
		Global.instance.gameObject.AddComponent<DraranorCloudSave>();

		// instantiate the arrays for tracking info about the installed files
		fileLoaders = new Dictionary<string, System.Action<byte[][]>>();
		gpgsFiles = new Dictionary<string, ISavedGameMetadata>();
		
		// handle fetching game files on login
		if (OnSigninAction==null)
			OnSigninAction = OnSignin;
		GameCenter_GPGSManager.SignedInEvent += OnSigninAction;

		// enable cloudsave in this scene
		active = true;
	}

	// upon triggering of OnSignIn, these files will be fetched
	public static void AddFileHandler(string filename, System.Action<byte[][]> handler)
	{
		// also track game engine local file handles for this filename
		fileLoaders.Add(filename, handler);
	}

	// if you are already signed in and want to force an update
	// otherwise the only way to trigger FetchFiles is with OnSignin event
	// which requires a user signout and signin
	public static void FetchFiles()
	{
		foreach (KeyValuePair<string, System.Action<byte[][]>> pair in fileLoaders)
		{
			string filename = pair.Key;
			System.Action<byte[][]> handler = pair.Value;
			
			// sequence to pull remote file
			ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
			savedGameClient.OpenWithAutomaticConflictResolution(filename, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (status1, metadata) =>
			{
				if (status1 == SavedGameRequestStatus.Success)
				{
					// Metadata is cached only after a read completes, and on failure too; SaveFile
					// cannot write a file until this has happened.
					savedGameClient.ReadBinaryData(metadata, (SavedGameRequestStatus status2, byte[] data) => 
					{					
						if (status2 == SavedGameRequestStatus.Success)
						{
							// if first saved game offline or error
							if (data != null)
							{
								// Handler is skipped when data is null, as happens for a brand-new
								// save.
								handler(new byte[][] { data });
							}
						}
						
						gpgsFiles[filename] = metadata;
					});
				}
			});
		}
	}

	static void OnSignin(bool signedIn)
	{
		if (signedIn)
		{
			FetchFiles();
		}
		else if (bSignInNag)	// (re)prompt the user to signin a few times on loads, present the gameservices signin UI
		{
			// record how many times we've nagged the user
			int nagCount = PlayerPrefs.GetInt("cloudsave-nagcount",0);

			// while you are under the nagging limit, request a sign in
			if (nagCount++<MaxSignInNags)
			{
				GameCenter_GPGSManager.SignIn();
			}

			PlayerPrefs.SetInt("cloudsave-nagcount",nagCount);

			// only nag once per run mostly (to prevent it from loading too many times)
			bSignInNag = false;	
		}
	}

	// return true on success
	public static bool SaveFile(string filename, byte[] data)
	{
		// Returns false until FetchFiles has cached metadata for this file.
		if (gpgsFiles.TryGetValue(filename, out ISavedGameMetadata metadata)==false)
		{
			return false;		
		}

		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;			
		SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder()
			.WithUpdatedPlayedTime(DateTime.UtcNow - DateTime.MinValue)
			.WithUpdatedDescription("Saved game at " + DateTime.UtcNow);
		
		SavedGameMetadataUpdate update = builder.Build();
		savedGameClient.CommitUpdate(metadata, update, data, (SavedGameRequestStatus status, ISavedGameMetadata meta) =>
		{
			if (status==SavedGameRequestStatus.Success)
			{
			}
		});

		// True means the commit was started, not that it finished; the result arrives later in the
		// callback.
		return true;
	}

	// return true on success
	public static bool DeleteFile(string filename)
	{
		if (gpgsFiles.TryGetValue(filename, out ISavedGameMetadata metadata)==false)
		{
			return false;		
		}

		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
		savedGameClient.Delete(metadata);
		gpgsFiles.Remove(filename);

		return true;
	}
	
	public static bool ResolveFile(string filename, byte[] data)
	{
		return SaveFile(filename, data);
	}
}
