/*
 * Keeps user settings in one serializable object, stored as JSON in a file named config under the
 * persistent data folder through FilePersistence. Every public property goes through Current,
 * which loads on first access, so settings can be read before Awake runs. Changes stay in memory
 * until Save writes the whole object. AllowPortrait is the only setting pushed to the platform at
 * once, both on load and on set.
 */
using System;
using UnityEngine;

public class Config : MonoBehaviour
{
    [Serializable]
    private class Settings
    {
        /// <summary>
        /// These initial values are what a player gets when no saved file exists.
        /// </summary>
        public SystemLanguage language = SystemLanguage.Unknown;
        public bool cloudSave = true;
        public bool shouldLogIn = true;
        public bool hasAutoSetResolution;
        public bool reduceMotion;
        public bool allowPortrait;
        public float musicVolume = 1;
        public float soundsVolume = 1;
        public int windowWidth;
        public int windowHeight;
    }

    private FilePersistence<Settings> persistence;
    private Settings settings;

    /// <summary>
    /// Lazy loading makes the order of Awake and other scripts' first reads irrelevant.
    /// </summary>
    private Settings Current
    {
        get
        {
            if (settings == null)
                Load();
            return settings;
        }
    }

    public SystemLanguage Language { get { return Current.language; } }
    public bool CloudSave { get { return Current.cloudSave; } set { Current.cloudSave = value; } }
    public bool ShouldLogIn { get { return Current.shouldLogIn; } set { Current.shouldLogIn = value; } }
    public bool HasAutoSetResolution { get { return Current.hasAutoSetResolution; } set { Current.hasAutoSetResolution = value; } }
    public bool ReduceMotion { get { return Current.reduceMotion; } set { Current.reduceMotion = value; } }
    public float MusicVolume { get { return Current.musicVolume; } set { Current.musicVolume = value; } }
    public float SoundsVolume { get { return Current.soundsVolume; } set { Current.soundsVolume = value; } }
    public int WindowWidth { get { return Current.windowWidth; } set { Current.windowWidth = value; } }
    public int WindowHeight { get { return Current.windowHeight; } set { Current.windowHeight = value; } }

    public bool AllowPortrait
    {
        get { return Current.allowPortrait; }
        set
        {
            Current.allowPortrait = value;
            ApplyAllowPortrait();
        }
    }

    void Awake()
    {
        if (settings == null)
            Load();
    }

    void Load()
    {
        persistence = new FilePersistence<Settings>(Application.persistentDataPath, "config");
        // A missing file gives null from Load, so defaults are used.
        settings = persistence.Load() ?? new Settings();
        ApplyAllowPortrait();
    }

    /// <summary>
    /// Both portrait orientations follow the one flag; landscape autorotation is left as it is.
    /// </summary>
    void ApplyAllowPortrait()
    {
        Screen.autorotateToPortrait = settings.allowPortrait;
        Screen.autorotateToPortraitUpsideDown = settings.allowPortrait;
    }

    public void Save()
    {
        // Reading Current first makes sure Load has created persistence, even if no setting was
        // touched and Awake has not run.
        var current = Current;
        persistence.Save(current);
    }
}
