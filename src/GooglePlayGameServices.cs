/*
 * Keeps the player's profiles and per-game states in one cloud saved game and synchronizes them in
 * a cycle of open, read, merge and save driven by callbacks. Synchronize starts the cycle when
 * Closed. Open asks for the "autosave" slot with manual conflict resolution, and OnConflict keeps
 * the original copy and queues the other one. OnRead merges the cloud copy and every queued copy
 * into the local data, answers the waiting callbacks, then Save commits the merged bytes back.
 * Requests made while saving wait in a second queue and restart the cycle after the save, while
 * the Get and Set methods work on the in-memory data at any time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

using static Profiles;

[RequireComponent(typeof(Config))]
public class GooglePlayGameServices : MonoBehaviour
{
	private const string saveGameId = "autosave";

	/// <summary>
	/// Holds everything written to the saved game. JsonUtility does not serialize a Dictionary, so
	/// the two serialized lists carry gameStates as parallel keys and values.
	/// </summary>
	[System.Serializable]
	private class GooglePlayGamesServicesData : ISerializationCallbackReceiver
	{
		public ProfilesState profilesState;
		public Dictionary<string, GameState> gameStates;

		[SerializeField]
		private List<string> gameStatesKeys;
		[SerializeField]
		private List<GameState> gameStatesValues;

		public GooglePlayGamesServicesData()
		{
			profilesState = new ProfilesState();
			gameStates = new Dictionary<string, GameState>();
		}

		/// <summary>
		/// Rebuilds both lists from the dictionary just before JsonUtility writes them, so index i
		/// of each list describes the same entry.
		/// </summary>
		public void OnBeforeSerialize()
		{
			gameStatesKeys = new List<string>();
			gameStatesValues = new List<GameState>();
			foreach (KeyValuePair<string, GameState> element in gameStates)
			{
				gameStatesKeys.Add(element.Key);
				gameStatesValues.Add(element.Value);
			}
		}
		public void OnAfterDeserialize()
		{
			gameStates.Clear();
			Debug.Log(string.Format("Found {0} GameState keys and {1} GameState values", gameStatesKeys.Count, gameStatesValues.Count));
			// Pairs entries only up to the shorter list: 3 keys with 2 values restore 2 game
			// states and drop the third key. A repeated key makes Dictionary.Add throw.
			for (int index = 0; index != Mathf.Min(gameStatesKeys.Count, gameStatesValues.Count); index++)
			{
				Debug.Log(string.Format("Found GameState with id: {0}", gameStatesKeys[index]));
				gameStates.Add(gameStatesKeys[index], gameStatesValues[index]);
			}
		}

		/// <summary>
		/// Decodes UTF-8 JSON. Any exception becomes null, which OnConflict and OnRead treat as
		/// unreadable data.
		/// </summary>
		public static GooglePlayGamesServicesData FromBytes(byte[] bytes)
		{
			try
			{
				string json = System.Text.Encoding.UTF8.GetString(bytes);
				GooglePlayGamesServicesData result = JsonUtility.FromJson<GooglePlayGamesServicesData>(json);
				Debug.Log("GooglePlayGamesServicesData.FromBytes succeeded");
				return result;
			}
			catch (System.Exception)
			{
				Debug.Log("GooglePlayGamesServicesData.FromBytes failed");
				return null;
			}
		}
		/// <summary>
		/// Returns null instead of throwing when serialization fails.
		/// </summary>
		public byte[] ToBytes()
		{
			try
			{
				string json = JsonUtility.ToJson(this);
				byte[] result = System.Text.Encoding.UTF8.GetBytes(json);
				Debug.Log("GooglePlayGamesServicesData.ToBytes succeeded");
				return result;
			}
			catch (System.Exception)
			{
				Debug.Log("GooglePlayGamesServicesData.ToBytes failed");
				return null;
			}
		}

		/// <summary>
		/// Merges the profiles through ProfilesState.MergeIn. A game id found in both is merged
		/// into the local GameState, and an id found only in reference is adopted as given. A null
		/// reference changes nothing, which lets OnRead pass an empty save straight through.
		/// </summary>
		public void MergeIn(GooglePlayGamesServicesData reference)
		{
			if (reference == null)
			{
				Debug.Log("GooglePlayGamesServicesData.MergeIn failed: reference == null");
				return;
			}
			profilesState.MergeIn(reference.profilesState);
			foreach (string id in reference.gameStates.Keys)
			{
				GameState referenceGameState = reference.gameStates[id];
				if (gameStates.ContainsKey(id))
				{
					GameState gameState = gameStates[id];
					gameState.MergeIn(referenceGameState);
				}
				else
				{
					gameStates[id] = referenceGameState;
				}
			}
		}
	}

	/// <summary>
	/// Saving is the only state in which new requests are held back for a later cycle.
	/// </summary>
	private enum GooglePlayGamesServicesState
	{
		Closed,
		Opening,
		Reading,
		Saving,
	}

	public delegate void SynchronizeCallback(bool success);

	public UnityEvent onSynchronize;

	private GooglePlayGamesServicesData data;
	/// <summary>
	/// Parsed copies from conflicts, waiting to be merged in OnRead after the cloud copy.
	/// </summary>
	private Queue<GooglePlayGamesServicesData> merge;
	/// <summary>
	/// Handle of the opened saved game. ReadBinaryData and CommitUpdate need it, and OnSave
	/// replaces it with the committed one.
	/// </summary>
	private ISavedGameMetadata metadata;
	private bool queued;

	private GooglePlayGamesServicesState state;
	/// <summary>
	/// Callbacks answered by the read of the current cycle, while the second queue holds the ones
	/// that arrive during a save.
	/// </summary>
	private Queue<SynchronizeCallback> synchronizeCallbacks;
	private Queue<SynchronizeCallback> queuedSynchronizeCallbacks;

	private Config config;

	void Awake()
	{
		data = new GooglePlayGamesServicesData();
		merge = new Queue<GooglePlayGamesServicesData>();
		queued = false;
		state = GooglePlayGamesServicesState.Closed;
		synchronizeCallbacks = new Queue<SynchronizeCallback>();
		queuedSynchronizeCallbacks = new Queue<SynchronizeCallback>();

		config = GetComponent<Config>();
	}

	public void Synchronize(SynchronizeCallback callback = null)
	{
		// When unauthenticated the callback is neither queued nor invoked.
		if (!Social.localUser.authenticated)
		{
			Debug.Log("GooglePlayGameServices.Synchronize failed: not authenticated");
			return;
		}
		if (!config.CloudSave)
		{
			// NOTE - this provides no feedback to the caller
			return;
		}
		switch (state)
		{
		case GooglePlayGamesServicesState.Closed:
			Debug.Log("GooglePlayGameServices.Synchronize succeeded: starting to open");
			synchronizeCallbacks.Enqueue(callback);
			Open();
			break;
		// A cycle that has not finished reading yet will answer this caller too.
		case GooglePlayGamesServicesState.Opening:
		case GooglePlayGamesServicesState.Reading:
			Debug.Log(string.Format("GooglePlayGameServices.Synchronize succeeded: state is already {0}", state));
			synchronizeCallbacks.Enqueue(callback);
			break;
		// The read has already happened, so this caller waits. FinishSynchronizing moves the queue
		// over and starts a new cycle.
		case GooglePlayGamesServicesState.Saving:
			Debug.Log(string.Format("GooglePlayGameServices.Synchronize queued: state is already {0}", state));
			queuedSynchronizeCallbacks.Enqueue(callback);
			queued = true;
			break;
		default:
			break;
		}
	}

	private void Open()
	{
		Debug.Log("GooglePlayGameServices.Open");
		state = GooglePlayGamesServicesState.Opening;
		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
		// Passing true prefetches both copies on conflict, so OnConflict receives bytes it can
		// parse.
		savedGameClient.OpenWithManualConflictResolution
		(
			saveGameId,
			DataSource.ReadCacheOrNetwork,
			true,
			OnConflict,
			OnOpen
		);
	}
	private void OnConflict
	(
		IConflictResolver resolver,
		ISavedGameMetadata original,
		byte[] originalBytes,
		ISavedGameMetadata unmerged,
		byte[] unmergedBytes
	)
	{
		Debug.Log("GooglePlayGameServices.OnConflict");
		// The original copy wins the conflict. The other copy is parsed and queued so OnRead can
		// still merge its content. A copy that does not parse is dropped.
		resolver.ChooseMetadata(original);
		GooglePlayGamesServicesData unmergedData = GooglePlayGamesServicesData.FromBytes(unmergedBytes);
		if (unmergedData != null)
		{
			merge.Enqueue(unmergedData);
		}
	}
	private void OnOpen(SavedGameRequestStatus status, ISavedGameMetadata openedMetadata)
	{
		Debug.Log(string.Format("GooglePlayGameServices.OnOpen status: {0}, openedMetadata: {1}", status, openedMetadata));
		metadata = openedMetadata;
		// CloudSave is checked again because it may have been switched off while the open was
		// pending.
		if (config.CloudSave && status == SavedGameRequestStatus.Success)
		{
			Read();
		}
		else
		{
			FinishReading(false);
		}
	}

	private void Read()
	{
		Debug.Log(string.Format("GooglePlayGameServices.Read"));
		state = GooglePlayGamesServicesState.Reading;
		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
		savedGameClient.ReadBinaryData(metadata, OnRead);
	}
	private void OnRead(SavedGameRequestStatus status, byte[] bytes)
	{
		Debug.Log("GooglePlayGameServices.OnRead status: " + status);
		// A saved game that is there but cannot be read fails the read, so Save does not overwrite it.
		GooglePlayGamesServicesData read = status == SavedGameRequestStatus.Success ? GooglePlayGamesServicesData.FromBytes(bytes) : null;
		// Empty bytes, as in a slot that holds nothing yet, pass even when nothing parses, and
		// MergeIn then ignores the null.
		if (config.CloudSave && status == SavedGameRequestStatus.Success && (read != null || bytes.Length == 0))
		{
			data.MergeIn(read);
			while (merge.Count != 0)
			{
				data.MergeIn(merge.Dequeue());
			}
			// Callbacks and onSynchronize see the merged data before the commit starts. A callback
			// that calls Synchronize here is added to the queue being drained, so this same read
			// answers it.
			FinishReading(true);
			Save();
		}
		else
		{
			FinishReading(false);
		}
	}

	/// <summary>
	/// Null callbacks are skipped. On failure no save follows, so the cycle ends here. On success
	/// it ends in OnSave.
	/// </summary>
	private void FinishReading(bool success)
	{
		while (synchronizeCallbacks.Count != 0)
		{
			SynchronizeCallback callback = synchronizeCallbacks.Dequeue();
			if (callback != null)
			{
				callback.Invoke(success);
			}
		}
		if (success)
		{
			onSynchronize.Invoke();
		}
		else
		{
			FinishSynchronizing();
		}
	}

	private void Save()
	{
		Debug.Log("GooglePlayGameServices.Save");
		state = GooglePlayGamesServicesState.Saving;
		byte[] bytes = data.ToBytes();
		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
		SavedGameMetadataUpdate updatedMetadata =
			new SavedGameMetadataUpdate.Builder()
				.WithUpdatedDescription(string.Format("Auto-saved at {0}", System.DateTime.UtcNow.ToString()))
				.Build();
		// Commits the whole merged data with a description stamped in UTC.
		savedGameClient.CommitUpdate(metadata, updatedMetadata, bytes, OnSave);
	}
	private void OnSave(SavedGameRequestStatus status, ISavedGameMetadata savedMetadata)
	{
		Debug.Log(string.Format("GooglePlayGameServices.OnSave status: {0}, savedMetadata: {1}", status, savedMetadata));
		// The cycle ends whatever the status, because every caller was already answered in
		// FinishReading.
		metadata = savedMetadata;
		FinishSynchronizing();
	}

	/// <summary>
	/// The restart passes no callback of its own, since the deferred callbacks are already in the
	/// active queue. If Synchronize returns early, they stay queued for the next cycle that runs.
	/// </summary>
	private void FinishSynchronizing()
	{
		state = GooglePlayGamesServicesState.Closed;
		if (queued)
		{
			queued = false;
			while (queuedSynchronizeCallbacks.Count != 0)
			{
				synchronizeCallbacks.Enqueue(queuedSynchronizeCallbacks.Dequeue());
			}
			Synchronize();
		}
	}

	/// <summary>
	/// Returns the stored object itself, or null when the id is unknown.
	/// </summary>
	public GameState GetGameState(string id)
	{
		if (data == null)
		{
			Debug.Log("GooglePlayGameServices.GetGameState failed: data == null");
			return null;
		}
		if (!data.gameStates.ContainsKey(id))
		{
			Debug.Log("GooglePlayGameServices.GetGameState failed: no state exists for: " + id);
			return null;
		}

		Debug.Log("GooglePlayGameServices.GetGameState succeeded for: " + id);
		return data.gameStates[id];
	}
	/// <summary>
	/// Replaces any existing entry without merging. The cloud copy changes only at the Save of a
	/// later Synchronize.
	/// </summary>
	public void SetGameState(string id, GameState gameState)
	{
		if (data == null)
		{
			Debug.Log("GooglePlayGameServices.SetGameState failed: data == null");
			return;
		}
		data.gameStates[id] = gameState;
		Debug.Log("GooglePlayGameServices.SetGameState succeeded for: " + id);
	}

	public ProfilesState GetProfilesState()
	{
		if (data == null)
		{
			Debug.Log("GooglePlayGameServices.GetProfilesState failed: data == null");
			return null;
		}
		Debug.Log("GooglePlayGameServices.GetProfilesState succeeded");
		return data.profilesState;
	}
	public void SetProfilesState(ProfilesState profilesState)
	{
		if (data == null)
		{
			Debug.Log("GooglePlayGameServices.SetProfilesState failed: data == null");
			return;
		}
		data.profilesState = profilesState;
		Debug.Log("GooglePlayGameServices.SetProfilesState succeeded");
	}
}
