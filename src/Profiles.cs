/*
 * Keeps the list of save profiles in a file under the persistent data path and merges it with a
 * Google Play copy on each synchronize event. Load must run before the lookups, which all read
 * state; a null load result becomes an empty list. Open makes a profile current, marks it no
 * longer fresh and raises onChange, which Progress uses to point its storage at that profile.
 * Merges match profiles by id and keep whichever has the later modified time.
 */
using UnityEngine.Events;
using System.Collections.Generic;
using System;

public class Profiles : UnityEngine.MonoBehaviour
{
    private Profile current;
    private bool loaded;
    private Persistence persistence;
    private ProfilesState state;
    private GooglePlayGameServices googlePlay;

    public UnityEvent onChange;

    [Serializable] private class Persistence : FilePersistence<ProfilesState> {
        public Persistence (string directory, string filename) : base (directory, filename) {}
    }

    [Serializable] public class ProfilesState
    {
        public List<Profile> profiles;

        public ProfilesState()
        {
            profiles = new List<Profile>();
        }

        /// <summary>
        /// Returns true if any reference profile was added or overwrote a local one. A null
        /// reference changes nothing, and local profiles absent from the reference stay.
        /// </summary>
        public bool MergeIn(ProfilesState reference)
        {
            if (reference == null)
                return false;

            bool modified = false;

            foreach (Profile referenceProfile in reference.profiles)
                if (MergeInProfile(referenceProfile))
                    modified = true;

            return modified;
        }

        /// <summary>
        /// The newer modified time wins and a tie keeps the local copy. Local 10:00 against
        /// reference 10:05 copies description, modified and fresh across, while equal times return
        /// false. An unmatched reference object is added itself, so both states then hold the same
        /// instance.
        /// </summary>
        private bool MergeInProfile(Profile referenceProfile)
        {
            foreach (Profile profile in profiles)
            {
                if (profile.id == referenceProfile.id)
                {
                    if (profile.modified >= referenceProfile.modified)
                        return false;

                    profile.description = referenceProfile.description;
                    profile.modified = referenceProfile.modified;
                    profile.fresh = referenceProfile.fresh;

                    return true;
                }
            }

            profiles.Add(referenceProfile);

            return true;
        }
    }

    [Serializable] public class Profile: UnityEngine.ISerializationCallbackReceiver
    {
        public string id;
        public string description;
        public DateTime modified;
        public bool fresh;

        /// <summary>
        /// Unity's serializer does not store DateTime, so the timestamp is written as this ToBinary
        /// long and restored after loading.
        /// </summary>
        [UnityEngine.SerializeField] private long modifiedEncoded;

        public Profile(string id, string description, DateTime modified)
        {
            this.id = id;
            this.description = description;
            this.modified = modified;

            this.fresh = true;
        }

        public void OnBeforeSerialize()
        {
            modifiedEncoded = modified.ToBinary();
        }

        public void OnAfterDeserialize()
        {
            modified = DateTime.FromBinary(modifiedEncoded);
        }
    }

    /// <summary>
    /// Fresh profiles, created but never opened or played, are left out.
    /// </summary>
    public int Count
    {
        get {
            int count = 0;

            foreach (Profile profile in state.profiles)
                if (! profile.fresh)
                    count++;

            return count;
        }
    }

    public bool Loaded
    {
        get { return loaded; }
    }

    public Profile Current
    {
        get { return current; }
    }

    public ProfilesState State
    {
        get { return state; }
    }

    void Awake()
    {
        loaded = false;
        googlePlay = GetComponent<GooglePlayGameServices>();
        persistence = new Persistence(UnityEngine.Application.persistentDataPath, "profiles");
    }

    void OnEnable()
    {
        googlePlay.onSynchronize.AddListener(OnGooglePlaySynchronize);
    }

    void OnDisable()
    {
        googlePlay.onSynchronize.RemoveListener(OnGooglePlaySynchronize);
    }

    /// <summary>
    /// Merges remote profiles in, pushes the merged list back, then saves and notifies even if
    /// nothing changed.
    /// </summary>
    void OnGooglePlaySynchronize()
    {
        state.MergeIn(googlePlay.GetProfilesState());
        googlePlay.SetProfilesState(state);
        Save();
        onChange.Invoke();
    }

    public void Save()
    {
        persistence.Save(state);
    }

    public void Delete()
    {
        persistence.Delete();
    }

    public void Load()
    {
        Import(persistence.Load());
        loaded = true;
    }

    /// <summary>
    /// An unknown id gets an empty description, the current UTC time and the fresh flag. It is
    /// added to the list but not saved.
    /// </summary>
    private Profile FindOrCreate(string id)
    {
        foreach (Profile profile in state.profiles)
            if (profile.id == id)
                return profile;

        Profile newProfile = new Profile(id, string.Empty, DateTime.UtcNow);
        state.profiles.Add(newProfile);
        return newProfile;
    }

    public void Open(string id)
    {
        current = FindOrCreate(id);
        current.fresh = false;
        onChange.Invoke();
    }

    /// <summary>
    /// With no opened profiles this opens profile_1, creating it if needed; otherwise it opens the
    /// first non-fresh profile in list order.
    /// </summary>
    public void OpenDefault()
    {
        if (Count == 0)
            Open("profile_1");
        else
            foreach (Profile profile in state.profiles)
                if (! profile.fresh)
                {
                    Open(profile.id);
                    return;
                }
    }

    public Profile Preview(string id)
    {
        foreach (Profile profile in state.profiles)
            if (profile.id == id)
                return profile;

        return null;
    }

    /// <summary>
    /// The strict comparison keeps the earlier entry on a tie. An empty list creates profile_1,
    /// which stays fresh and unsaved.
    /// </summary>
    public Profile PreviewMostRecentlyModified()
    {
        Profile mostRecent = null;

        foreach (Profile profile in state.profiles)
            if (mostRecent == null || mostRecent.modified < profile.modified)
                mostRecent = profile;

        if (mostRecent == null)
            mostRecent = FindOrCreate("profile_1");

        return mostRecent;
    }

    /// <summary>
    /// Returns the live list, so changes made by callers alter the state.
    /// </summary>
    public List<Profile> GetAll()
    {
        return state.profiles;
    }

    private void Import(ProfilesState profilesState)
    {
        state = profilesState;

        if (state == null)
        {
            Reset();
            return;
        }
    }

    private void Reset()
    {
        state = new ProfilesState();
    }
}
