/*
 * Holds one player's save progress and merges another device's copy into it. Unity serializes it
 * through ISerializationCallbackReceiver: before serializing, the timestamp and the level-state
 * dictionary are flattened into plain fields, and after deserializing they are rebuilt. MergeIn
 * picks one of three outcomes. It ignores the other copy when that copy's id is in the local
 * ignored list. It adopts the other copy wholesale when the local id is in that copy's ignored
 * list. Otherwise it combines both: it keeps the smaller id, unions the lists, takes the newer
 * copy's last-played level and unlock flag, and takes the newer LevelState for each level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GameState : ISerializationCallbackReceiver
{
	public enum MergeResult { Ignore, Replace, Merge }
	public enum FinalLevelStage { Normal, TwoMonoliths, CompletedTwoMonoliths, FourMonoliths, CompletedFourMonoliths }
	public enum FinalTrainCarriageState { Hidden, Shown, ShownAndSlimed }
	
	
	/// <summary>
	/// Identifies this save. It is checked against the other copy's ignored list, and when two
	/// copies merge, the smaller of the two ids survives.
	/// </summary>
	public long id;
	/// <summary>
	/// MergeIn compares this to decide which copy's lastPlayed and unlockAllLevels win. It is
	/// stored through modifiedEncoded because the Unity serializer does not handle DateTime.
	/// </summary>
	public DateTime modified;
	
	/// <summary>
	/// Ids whose data must never be merged in. If a reference copy's ignored list holds the local
	/// id, local data is replaced instead of merged.
	/// </summary>
	public List<long> ignored;
	/// <summary>
	/// Ids of saves already folded into this one. When two differing ids merge, the larger one is
	/// added here.
	/// </summary>
	public List<long> merged;
	
	/// <summary>
	/// -1 means no level has been played yet.
	/// </summary>
	public int lastPlayed;
	
	public List<int> attemptedLevels;
	public List<int> completedLevels;
	public List<int> completedSecondaryLevels;
	public List<int> completedSecrets;
	public List<int> secretsShown;
	
	public List<string> savedLevelHashes;
	
	public List<FinalTrainCarriageState> finalTrain;
	
	public bool playing;
	
	public bool hasPressedEditButton;
	public bool hasPressedResetButton;
	
	public FinalLevelStage finalLevelStage;
	public FinalLevel.SecretObstacleRaiseCondition finalLevelFirstConditionMet;
	public FinalLevel.SecretObstacleRaiseCondition finalLevelSecondConditionMet;
	
	public bool unlockAllLevels;
	public float levelSelectScale;
	
	public Dictionary<string, LevelState> levelStates;
	
	public bool hasSeenRateTheGameButton;
	public bool hideRateTheGameButton;
	
	
	[SerializeField] private long modifiedEncoded;
	
	/// <summary>
	/// Index-aligned key and value lists that stand in for levelStates, since the Unity serializer
	/// does not handle Dictionary.
	/// </summary>
	[SerializeField] private List<string> levelStatesKeys;
	[SerializeField] private List<LevelState> levelStatesValues;
	
	
	public GameState()
	{
		ignored = new List<long>();
		merged = new List<long>();
		
		lastPlayed = -1;
		
		attemptedLevels = new List<int>();
		completedLevels = new List<int>();
		completedSecondaryLevels = new List<int>();
		completedSecrets = new List<int>();
		secretsShown = new List<int>();
		
		savedLevelHashes = new List<string>();
		
		playing = true;
		
		hasPressedEditButton = false;
		hasPressedResetButton = false;
		
		finalLevelStage = FinalLevelStage.Normal;
		finalLevelFirstConditionMet = FinalLevel.SecretObstacleRaiseCondition.None;
		finalLevelSecondConditionMet = FinalLevel.SecretObstacleRaiseCondition.None;
		
		unlockAllLevels = false;
		levelSelectScale = 0;
		
		levelStates = new Dictionary<string, LevelState>();
		
		hasSeenRateTheGameButton = false;
		hideRateTheGameButton = false;
	}
	
	public void OnBeforeSerialize()
	{
		// ToBinary keeps the DateTimeKind along with the ticks, so FromBinary restores the same
		// value after loading.
		modifiedEncoded = modified.ToBinary();
		
		// New lists are built on every pass, so no entry from an earlier serialization lingers.
		levelStatesKeys = new List<string>();
		levelStatesValues = new List<LevelState>();
		
		foreach (KeyValuePair<string, LevelState> kvp in levelStates)
		{
			levelStatesKeys.Add(kvp.Key);
			levelStatesValues.Add(kvp.Value);
		}
	}
	
	public void OnAfterDeserialize()
	{
		modified = DateTime.FromBinary(modifiedEncoded);
		
		levelStates.Clear();
		
		// Pairs are rebuilt only up to the shorter list, so an unpaired key or value is dropped. A
		// repeated key makes Dictionary.Add throw.
		for (int i = 0; i != Mathf.Min(levelStatesKeys.Count, levelStatesValues.Count); i++)
		{
			levelStates.Add(levelStatesKeys[i], levelStatesValues[i]);
		}
	}
	
	public MergeResult MergeIn(GameState reference)
	{
		if (reference == null)
		{
			Debug.Log("GameState.MergeIn ignored: reference == null");
			return MergeResult.Ignore;
		}
		
		if (ignored.IndexOf(reference.id) != -1)
		{
			Debug.Log("GameState.MergeIn ignored: reference.id in local ignored list");
			return MergeResult.Ignore;
		}
		
		// The other copy has disowned the local id, so every progress field is taken from it. The
		// lists and the dictionary are assigned by reference, so both objects share them
		// afterwards. Only ignored is unioned, so both sides' exclusions are kept. The playing and
		// modified fields are not taken over.
		if (reference.ignored.IndexOf(id) != -1)
		{
			id = reference.id;
			
			merged = reference.merged;
			
			lastPlayed = reference.lastPlayed;
			
			attemptedLevels = reference.attemptedLevels;
			completedLevels = reference.completedLevels;
			completedSecondaryLevels = reference.completedSecondaryLevels;
			completedSecrets = reference.completedSecrets;
			secretsShown = reference.secretsShown;
			
			savedLevelHashes = reference.savedLevelHashes;
			
			hasPressedEditButton = reference.hasPressedEditButton;
			hasPressedResetButton = reference.hasPressedResetButton;
			
			finalLevelStage = reference.finalLevelStage;
			finalLevelFirstConditionMet = reference.finalLevelFirstConditionMet;
			finalLevelSecondConditionMet = reference.finalLevelSecondConditionMet;
			
			unlockAllLevels = reference.unlockAllLevels;
			levelSelectScale = reference.levelSelectScale;
			
			levelStates = reference.levelStates;
			
			hasSeenRateTheGameButton = reference.hasSeenRateTheGameButton;
			hideRateTheGameButton = reference.hideRateTheGameButton;
			
			MergeLists(ignored, reference.ignored);
			
			Debug.Log("GameState.MergeIn replacing local data: local id in reference ignored list");
			return MergeResult.Replace;
		}
		
		
		// Both copies converge on the smaller id, and the larger one is remembered in merged.
		// Example: local 700 and reference 500 give id 500, and 700 is added to merged. Because
		// GenerateId encodes UTC ticks, the smaller id belongs to the earlier-created save.
		if (id != reference.id)
		{
			long max = Math.Max(id, reference.id);
			id = Math.Min(id, reference.id);
			
			if (merged.IndexOf(max) == -1) merged.Add(max);
		}
		
		// Only these two fields follow whichever copy was modified later. On a tie, the local
		// values stay.
		if (reference.modified > modified)
		{
			lastPlayed = reference.lastPlayed;
			
			unlockAllLevels = reference.unlockAllLevels;
		}
		
		// Stages only advance, because the later enum position wins. Example: local TwoMonoliths
		// against reference CompletedTwoMonoliths yields CompletedTwoMonoliths.
		finalLevelStage = finalLevelStage <= reference.finalLevelStage ? reference.finalLevelStage : finalLevelStage;
		
		MergeLists(merged, reference.merged);
		MergeLists(ignored, reference.ignored);
		
		MergeLists(attemptedLevels, reference.attemptedLevels);
		MergeLists(completedLevels, reference.completedLevels);
		MergeLists(completedSecondaryLevels, reference.completedSecondaryLevels);
		MergeLists(completedSecrets, reference.completedSecrets);
		MergeLists(secretsShown, reference.secretsShown);
		
		MergeLists(savedLevelHashes, reference.savedLevelHashes);
		
		foreach (string hash in reference.levelStates.Keys)
		{
			MergeInLevelState(hash, reference.levelStates[hash]);
		}
		
		// A condition already recorded locally is kept. The reference's value fills it only while
		// the local value is still None.
		if (finalLevelFirstConditionMet == FinalLevel.SecretObstacleRaiseCondition.None) finalLevelFirstConditionMet = reference.finalLevelFirstConditionMet;
		if (finalLevelSecondConditionMet == FinalLevel.SecretObstacleRaiseCondition.None) finalLevelSecondConditionMet = reference.finalLevelSecondConditionMet;
		
		// Once either copy has seen or hidden the button, the merged state has too.
		hasSeenRateTheGameButton |= reference.hasSeenRateTheGameButton;
		hideRateTheGameButton |= reference.hideRateTheGameButton;
		
		Debug.Log("GameState.MergeIn merging in data");
		return MergeResult.Merge;
	}
	
	/// <summary>
	/// A level state is skipped if its own id is in the ignored list. The local entry is kept if it
	/// is at least as recent, so a tie keeps local. Otherwise the reference object itself is stored
	/// under the hash, and added if the hash is absent.
	/// </summary>
	public void MergeInLevelState(string hash, LevelState referenceLevelState)
	{
		if (ignored.IndexOf(referenceLevelState.id) != -1) return;
		
		if (levelStates.ContainsKey(hash))
		{
			var localLevelState = levelStates[hash];
			
			if (localLevelState.modified >= referenceLevelState.modified) return;
		}
		
		levelStates[hash] = referenceLevelState;
	}
	
	
	/// <summary>
	/// Appends each reference element that is not already present, compared with Equals, after the
	/// existing entries, whose order is kept. Duplicates already in destination stay. If either
	/// list is null, nothing happens.
	/// </summary>
	private static void MergeLists<T>(List<T> destination, List<T> reference)
	{
		if (destination == null || reference == null) return;
		
		foreach (T element in reference)
		{
			if (destination.IndexOf(element) == -1) destination.Add(element);
		}
	}
	
	/// <summary>
	/// Later calls give larger ids. Two calls that read the same clock value return equal ids.
	/// </summary>
	public static long GenerateId()
	{
		return DateTime.UtcNow.ToBinary();
	}
}
