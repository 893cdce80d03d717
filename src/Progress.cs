/*
 * Tracks one profile's progress: completed, secondary and secret levels, attempted levels, the
 * final-level stage, saved per-level states and interface flags. Storage follows Profiles: each
 * onChange points the file store at a folder named by the current profile id, and Load or Save
 * only log an error until then. Load imports the file, fills or migrates absent lists, folds
 * per-level files into the state and deletes them, optionally merges cloud data, then starts a
 * coroutine that awards earned achievements once they are active. Save also updates the current
 * profile's summary and timestamp and saves the profile list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;

public class Progress : UnityEngine.MonoBehaviour
{
    [Serializable] private class Persistence : FilePersistence<GameState> {
        public Persistence (string directory, string filename) : base (directory, filename) {}
    }

    private bool loaded;
    private GameState state;
    private Persistence persistence;
    /// <summary>
    /// -1 means no level is pending; Complete and SecondaryComplete set it and ShowedCompletedLevel
    /// clears it. justCompletedType tells which exit it was.
    /// </summary>
    private int justCompleted;
    private bool justCompletedSecret;
    private DoorExitType justCompletedType;
    private Config config;
    private GooglePlayGameServices googlePlay;
    private Logger logger;
    private Profiles profiles;
    /// <summary>
    /// Non-null while CheckAchievements runs, so Load does not start a second copy.
    /// </summary>
    private UnityEngine.Coroutine checkAchievements;
    public Achievements achievements;

    public LevelDatabase levels;

    public UnityEvent onChange;

    public GameState State { get { return state; } }
    public int LastPlayed { get { return state.lastPlayed; } }
    public int JustCompleted { get { return justCompleted; } }
    public DoorExitType JustCompletedType {get { return justCompletedType; } }
    public bool JustCompletedSecret { get { return justCompletedSecret; } }

    /// <summary>
    /// Setting raises onChange but does not save.
    /// </summary>
    public bool UnlockAllLevels {
        set {
            state.unlockAllLevels = value;
            onChange.Invoke();
        }
        get { return state.unlockAllLevels; }
    }

    /// <summary>
    /// Unlike UnlockAllLevels, setting this raises no onChange.
    /// </summary>
    public float LevelSelectScale {
        set {
            state.levelSelectScale = value;
        }
        get { return state.levelSelectScale; }
    }

    public FinalLevel.SecretObstacleRaiseCondition FinalLevelFirstConditionMet {
        get { return state.finalLevelFirstConditionMet; }
        set { state.finalLevelFirstConditionMet = value; }
    }

    public FinalLevel.SecretObstacleRaiseCondition FinalLevelSecondConditionMet {
        get { return state.finalLevelSecondConditionMet; }
        set { state.finalLevelSecondConditionMet = value; }
    }

    public bool Loaded
    {
        get { return loaded; }
    }

    void Awake()
    {
        loaded = false;
        config = GetComponent<Config>();
        googlePlay = GetComponent<GooglePlayGameServices>();
        logger = GetComponent<Logger>();
        profiles = GetComponent<Profiles>();
        justCompleted = -1;
    }

    void OnEnable()
    {
        profiles.onChange.AddListener(OnProfileChange);
        googlePlay.onSynchronize.AddListener(OnGooglePlaySynchronize);
    }

    void OnDisable()
    {
        profiles.onChange.RemoveListener(OnProfileChange);
        googlePlay.onSynchronize.RemoveListener(OnGooglePlaySynchronize);
    }

    /// <summary>
    /// Does nothing until a profile is open, as remote progress is keyed by its id. When the merge
    /// result is not Ignore, the merged state is saved and the profile's summary and time are
    /// refreshed. Either way, the local game state and profile list are then sent back.
    /// </summary>
    void OnGooglePlaySynchronize()
    {
        if (profiles.Current == null)
            return;

        if (state.MergeIn(googlePlay.GetGameState(profiles.Current.id)) != GameState.MergeResult.Ignore)
        {
            persistence.Save(state);
            profiles.Current.description = GetSaveDescription();
            profiles.Current.modified = DateTime.UtcNow;
            profiles.Save();
            onChange.Invoke();
        }

        // Sending profile state also in case the mergeIn above was not remotely modified.
        googlePlay.SetGameState(profiles.Current.id, state);
        googlePlay.SetProfilesState(profiles.State);
    }

    /// <summary>
    /// Only repoints storage; the in-memory state stays as it was until Load reads the new
    /// profile's progress file.
    /// </summary>
    void OnProfileChange()
    {
        if (profiles.Current != null)
            persistence = new Persistence(Path.Combine(UnityEngine.Application.persistentDataPath, profiles.Current.id), "progress");
        else
            persistence = null;
    }

    /// <summary>
    /// Counts primary completions against enabled levels only, e.g. 12 completed of 40 enabled
    /// gives "12/40".
    /// </summary>
    public string GetSaveDescription()
    {
        int completed = state.completedLevels.Count;
        int total = levels.CountEnabledLevels();
        return string.Format("{0}/{1}", completed, total);
    }

    /// <summary>
    /// The profile list is saved too, so its summary and time match this save.
    /// </summary>
    public void Save()
    {
        if (persistence == null)
        {
            UnityEngine.Debug.LogError("Tried to save progress before opening a profile");
            return;
        }

        state.modified = DateTime.UtcNow;
        persistence.Save(state);
        profiles.Current.description = GetSaveDescription();
        profiles.Current.modified = DateTime.UtcNow;
        profiles.Save();
    }

    public void SaveAndSynchronize()
    {
        Save();
        googlePlay.Synchronize(null);
    }

    public void Load()
    {
        if (persistence == null)
        {
            UnityEngine.Debug.LogError("Tried to load progress before opening a profile");
            return;
        }

        Import(persistence.Load());
        string levelOutcomesPath = Path.Combine(Path.Combine(UnityEngine.Application.persistentDataPath, profiles.Current.id), "levels");

        // Absorb levels stored in files into progress
        if (Directory.Exists(levelOutcomesPath))
        {
            // Only hashes listed in savedLevelHashes are read, and a hash whose file loads as null
            // is skipped.
            foreach (string hash in state.savedLevelHashes)
            {
                var levelPersistence = new FilePersistence<LevelState>(levelOutcomesPath, hash);
                LevelState levelState = levelPersistence.Load();

                if (levelState == null)
                    continue;

                state.MergeInLevelState(hash, levelState);
            }

            // Saving first puts the absorbed states into the progress file before the folder is
            // deleted, so the absorption happens once.
            Save();
            Directory.Delete(levelOutcomesPath, true);
        }

        // The cloud copy is merged in memory only here and reaches disk on the next Save.
        if (config.CloudSave)
            state.MergeIn(googlePlay.GetGameState(profiles.Current.id));

        logger.Load();
        loaded = true;

        // Do not check if we are already checking
        if (checkAchievements == null)
            checkAchievements = StartCoroutine (CheckAchievements());
    }

    /// <summary>
    /// Fills lists that deserialize as null. A missing attemptedLevels list is rebuilt from
    /// completed levels plus any secondary completions not already among them, e.g. completed {1,
    /// 2} and secondary {2, 5} give {1, 2, 5}. A null state is replaced by a new one with a
    /// generated id.
    /// </summary>
    private void Import(GameState gameState)
    {
        state = gameState;

        if (state == null)
        {
            Reset();
            return;
        }

        if (state.completedSecondaryLevels == null)
            state.completedSecondaryLevels = new List<int>();

        if (state.attemptedLevels == null)
        { // migrate
            state.attemptedLevels = new List<int>();
            foreach (int level in state.completedLevels)
                state.attemptedLevels.Add(level);
            foreach (int level in state.completedSecondaryLevels)
                if (! state.completedLevels.Contains(level))
                    state.attemptedLevels.Add(level);
        }

        if (state.savedLevelHashes == null)
            state.savedLevelHashes = new List<string>();
    }

    private void Reset()
    {
        state = new GameState();
        state.id = GameState.GenerateId();
    }

    /// <summary>
    /// Sets TitleScreen.forceMultipleSlots before this profile is marked fresh, because that would
    /// lower Count. The old state's id and its merged ids join the ignored list, which the new
    /// state keeps. The profile is then saved fresh and synchronized, and the logger is reset.
    /// </summary>
    public void Clear()
    {
        if (profiles.Count > 1)
            TitleScreen.forceMultipleSlots = true;

        string levelOutcomesPath = Path.Combine(Path.Combine(UnityEngine.Application.persistentDataPath, profiles.Current.id), "levels");
        if (Directory.Exists (levelOutcomesPath))
            Directory.Delete(levelOutcomesPath, true);

        // ignoredIds is the old state's list object itself, so it outlives Reset and is reattached
        // below.
        List<long> ignoredIds = state.ignored;
        ignoredIds.Add(state.id);
        foreach (long id in state.merged)
            ignoredIds.Add(id);

        Reset();
        state.ignored = ignoredIds;
        profiles.Current.fresh = true;
        SaveAndSynchronize();
        logger.Reset();
    }

    public bool IsCompleted(int level)
    {
        return state.completedLevels.IndexOf(level) != -1;
    }

    /// <summary>
    /// Logs every call, repeats included. A first completion records the level, sets justCompleted
    /// and checks its pack achievement; only if that pack is now done does it check the all-packs
    /// one. Indices beyond the metadata skip the checks. Returns whether it was a first completion.
    /// </summary>
    public bool Complete(int level, string solution = null)
    {
        logger.LevelCompleted(level, solution);

        if (! IsCompleted(level))
        {
            state.completedLevels.Add(level);
            justCompleted = level;
            justCompletedType = DoorExitType.Primary;
            if (level < levels.Metadata.Count)
                if (CheckCompletedPackAchievement(levels.Metadata[level].pack))
                    CheckCompletedAllPacksAchievement();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Disabled levels are skipped; an enabled level passes if either its primary or secondary exit
    /// is completed.
    /// </summary>
    public bool IsEveryLevelCompletedOrSecondaryCompleted()
    {
        for(int i = 0; i < levels.Metadata.Count; i++)
        {
            if (!levels.Metadata[i].enabled)
                continue;
            if (!IsCompleted(i) && !IsSecondaryCompleted(i))
                return false;
        }
        return true;
    }

    /// <summary>
    /// A level completed both ways counts twice.
    /// </summary>
    public int GetCompletedLevelCount()
    {
        return state.completedLevels.Count + state.completedSecondaryLevels.Count;
    }

    /// <summary>
    /// Awards every pack and all-packs achievement the current state already qualifies for. Clears
    /// checkAchievements on every exit so a later Load can start it again.
    /// </summary>
    private IEnumerator CheckAchievements()
    {
        // Wait until achievements is ready before proceeding.
        while (! achievements.IsSupportedAndActive())
            yield return new UnityEngine.WaitForSeconds(1f);

        if (persistence == null || state == null)
        {
            checkAchievements = null;
            yield break;
        }

        for (int p = 0; p < levels.Packs.Count; p++)
            CheckCompletedPackAchievement(p);
        CheckCompletedAllPacksAchievement();

        checkAchievements = null;
    }

    /// <summary>
    /// Returns true only if the pack has at least one enabled level and every one is completed. An
    /// out-of-range index or a pack with no enabled levels returns false. The achievement is
    /// granted only if completedPack has an entry for that index.
    /// </summary>
    private bool CheckCompletedPackAchievement(int pack)
    {
        if (pack >= levels.Packs.Count)
        {
            UnityEngine.Debug.LogError (string.Format("Pack index too high: {0}", pack));
            return false;
        }

        bool foundLevels = false;

        // Go through all the levels to see if any from this set are missing.
        for (int l = 0; l < levels.Metadata.Count; l++)
        {
            LevelMetadata metadata = levels.Metadata[l];

            if (! metadata.enabled)
                continue;

            // Only look at the levels for this pack.
            if (metadata.pack == pack)
            {
                if (! IsCompleted(l))
                    return false;

                foundLevels = true;
            }
        }

        if (! foundLevels)
            return false;

        if (pack < achievements.completedPack.Length)
            achievements.Complete(achievements.completedPack[pack]);
        else
            UnityEngine.Debug.LogError (string.Format("No achievement for completing pack {0}", pack));

        return true;
    }

    private bool CheckCompletedAllPacksAchievement()
    {
        // Do this in case a new level was completed, or all levels were
        // completed from a resource and none was awarded.
        for (int l = 0; l < levels.Metadata.Count; l++)
        {
            if (! levels.Metadata[l].enabled)
                continue;

            // Only primary completions count here. With no enabled levels nothing is missing, so
            // the achievement is awarded.
            if (!IsCompleted(l))
                return false;
        }

        achievements.Complete(achievements.completedAllPacks);

        return true;
    }

    public bool IsSecondaryCompleted(int level)
    {
        return state.completedSecondaryLevels.IndexOf(level) != -1;
    }

    /// <summary>
    /// Unlike Complete, this checks no achievements.
    /// </summary>
    public bool SecondaryComplete(int level, string solution = null)
    {
        logger.LevelCompletedSecondary(level, solution);
        if (! IsSecondaryCompleted(level))
        {
            state.completedSecondaryLevels.Add(level);
            justCompleted = level;
            justCompletedType = DoorExitType.Secondary;
            return true;
        }

        return false;
    }

    public bool IsSecretCompleted(int level)
    {
        return state.completedSecrets.IndexOf(level) != -1;
    }

    /// <summary>
    /// Sets justCompletedSecret but leaves justCompleted untouched.
    /// </summary>
    public bool SecretComplete(int level)
    {
        logger.LevelCompletedSecret(level);
        if (! IsSecretCompleted(level))
        {
            state.completedSecrets.Add(level);
            justCompletedSecret = true;
            return true;
        }

        return false;
    }

    public bool HasShownSecret(int level)
    {
        return state.secretsShown.Contains(level);
    }

    public void ShowedSecret(int level)
    {
        if (HasShownSecret(level))
            return;
        state.secretsShown.Add(level);
    }

    /// <summary>
    /// An empty index list counts as all complete.
    /// </summary>
    bool AllLevelsSecretComplete(List<int> indices)
    {
        foreach (int index in indices)
            if (! state.completedSecrets.Contains(index))
                return false;

        return true;
    }

    /// <summary>
    /// Depends only on secret completions, not on finalLevelStage.
    /// </summary>
    public bool HasUnlockedFinalLevelTwoMonoliths()
    {
        return AllLevelsSecretComplete (levels.FirstStageSecretSolutionLevelIndices);
    }

    /// <summary>
    /// finalLevelStage moves one step at a time through the setters below: Normal, TwoMonoliths,
    /// CompletedTwoMonoliths, FourMonoliths, CompletedFourMonoliths. Each setter ignores calls made
    /// at any other stage, so a repeated call changes nothing. The &gt;= checks treat later stages
    /// as having passed earlier ones.
    /// </summary>
    public bool HasShownIntroForFinalLevelTwoMonoliths()
    {
        return state.finalLevelStage >= GameState.FinalLevelStage.TwoMonoliths;
    }

    public bool ShouldIntroFinalLevelTwoMonoliths()
    {
        return state.finalLevelStage == GameState.FinalLevelStage.Normal;
    }

    public void ShowedIntroForFinalLevelTwoMonoliths()
    {
        if (! ShouldIntroFinalLevelTwoMonoliths())
            return;
        state.finalLevelStage = GameState.FinalLevelStage.TwoMonoliths;
    }

    public bool HasUnlockedFinalLevelFourMonoliths()
    {
        return  AllLevelsSecretComplete (levels.SecondStageSecretSolutionLevelIndices);
    }

    public bool HasShownIntroForFinalLevelFourMonoliths()
    {
        return state.finalLevelStage >= GameState.FinalLevelStage.FourMonoliths;
    }

    public bool ShouldIntroFinalLevelFourMonoliths()
    {
        return state.finalLevelStage == GameState.FinalLevelStage.CompletedTwoMonoliths;
    }

    public void ShowedIntroForFinalLevelFourMonoliths()
    {
        if (! ShouldIntroFinalLevelFourMonoliths())
            return;
        state.finalLevelStage = GameState.FinalLevelStage.FourMonoliths;
    }

    public bool HasCompletedFinalLevelWithTwoMonoliths()
    {
        return state.finalLevelStage >= GameState.FinalLevelStage.CompletedTwoMonoliths;
    }

    public void CompletedFinalLevelWithTwoMonoliths()
    {
        if (state.finalLevelStage != GameState.FinalLevelStage.TwoMonoliths)
            return;
        state.finalLevelStage = GameState.FinalLevelStage.CompletedTwoMonoliths;
    }

    public bool HasCompletedFinalLevelWithFourMonoliths()
    {
        return state.finalLevelStage == GameState.FinalLevelStage.CompletedFourMonoliths;
    }

    public void CompletedFinalLevelWithFourMonoliths()
    {
        if (state.finalLevelStage != GameState.FinalLevelStage.FourMonoliths)
            return;
        state.finalLevelStage = GameState.FinalLevelStage.CompletedFourMonoliths;
        // Reached only on the step into the last stage, so the achievement is requested once per
        // state.
        achievements.Complete(achievements.completedFinalLevelSecretSolution);
    }

    public bool IsPlaying()
    {
        return state.playing;
    }

    /// <summary>
    /// Records the level as last played and logs only its first attempt. Marking the profile
    /// non-fresh makes it count in Profiles.Count. None of this is saved until Save.
    /// </summary>
    public void Playing(int level)
    {
        state.lastPlayed = level;
        state.playing = true;

        if (! state.attemptedLevels.Contains(level))
        {
            state.attemptedLevels.Add(level);
            logger.LevelOpened (level);
        }

        profiles.Current.fresh = false;
    }

    public void LevelSelect() {
        state.playing = false;
        profiles.Current.fresh = false;
    }

    /// <summary>
    /// Clears both markers; justCompletedType keeps its last value.
    /// </summary>
    public void ShowedCompletedLevel()
    {
        justCompleted = -1;
        justCompletedSecret = false;
    }

    public bool HasPressedEditButton()
    {
        return state.hasPressedEditButton;
    }

    public void PressedEditButton()
    {
        state.hasPressedEditButton = true;
    }

    public bool HasPressedResetButton()
    {
        return state.hasPressedResetButton;
    }

    public void PressedResetButton()
    {
        state.hasPressedResetButton = true;
    }

    public LevelState GetLevel(string hash)
    {
        if (! state.levelStates.ContainsKey(hash))
            return null;

        return state.levelStates[hash];
    }

    /// <summary>
    /// Replaces any earlier state for the hash and lists the hash once in savedLevelHashes, which
    /// Load reads.
    /// </summary>
    public void SetLevel(string hash, LevelState levelState)
    {
        state.levelStates[hash] = levelState;

        if (state.savedLevelHashes.IndexOf(hash) == -1)
            state.savedLevelHashes.Add (hash);
    }

    public void DeleteLevel(string hash)
    {
        if (! state.levelStates.ContainsKey(hash))
            return;

        state.levelStates.Remove(hash);
        // No need to clear saved level hashes as it is only used as
        // a whitelist on loading and not all hashes need to exist.
    }

    /// <summary>
    /// Returns the stored list itself, and SetFinalTrain keeps the given list rather than a copy.
    /// </summary>
    public List<GameState.FinalTrainCarriageState> GetFinalTrain()
    {
        return state.finalTrain;
    }

    public void SetFinalTrain(List<GameState.FinalTrainCarriageState> finalTrain)
    {
        state.finalTrain = finalTrain;
    }

    public int CompletedPackCount()
    {
        int count = 0;

        for (int p = 0; p < levels.Packs.Count; p++)
            if (this.HasCompletedPack(p))
                count++;

        return count;
    }

    /// <summary>
    /// Same test as CheckCompletedPackAchievement, but it awards nothing and needs no range check:
    /// an unknown pack matches no level and returns false.
    /// </summary>
    public bool HasCompletedPack(int pack)
    {
        bool foundLevels = false;

        // Go through all the levels to see if any from this set are missing.
        for (int l = 0; l < levels.Metadata.Count; l++)
        {
            LevelMetadata metadata = levels.Metadata[l];

            if (!metadata.enabled)
                continue;

            // Only look at the levels for this pack.
            if (metadata.pack == pack)
            {
                if (! this.IsCompleted(l))
                    return false;

                foundLevels = true;
            }
        }

        return foundLevels;
    }

    /// <summary>
    /// These flag setters do not save; the flags persist on the next Save.
    /// </summary>
    public void SawRateTheGameButton()
    {
        state.hasSeenRateTheGameButton = true;
    }

    public bool HasSeenRateTheGameButton()
    {
        return state.hasSeenRateTheGameButton;
    }

    public void HideRateTheGameButton()
    {
        state.hideRateTheGameButton = true;
    }

    public bool ShouldHideRateTheGameButton()
    {
        return state.hideRateTheGameButton;
    }
}
