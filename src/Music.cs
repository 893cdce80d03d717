/*
 * Keeps two music tracks at their own fade level times the configured music volume, and applies
 * this again every frame in Update. FadeIn and FadeOut move a track's Volume to 1 or 0 over the
 * given seconds with a coroutine stored on the track. A new fade on the same track stops the old
 * one first.
 */
using System;
using System.Collections;
using UnityEngine;

public class Music : MonoBehaviour
{
    [Serializable]
    public class Track
    {
        public AudioSource audio;
        public float Volume = 1;

        internal IEnumerator fade;
    }

    public Track menu;
    public Track credits;

    private Config config;

    void Start()
    {
        config = FindObjectOfType<Config>();
    }

    void Update()
    {
        menu.audio.volume = menu.Volume * config.MusicVolume;
        credits.audio.volume = credits.Volume * config.MusicVolume;
    }

    public void FadeIn(Track track, float seconds)
    {
        Fade(track, 1, seconds);
    }

    public void FadeOut(Track track, float seconds)
    {
        Fade(track, 0, seconds);
    }

    void Fade(Track track, float volume, float seconds)
    {
        if (track.fade != null)
            StopCoroutine(track.fade);
        StartCoroutine(track.fade = FadeTransition(track, volume, seconds));
    }

    IEnumerator FadeTransition(Track track, float volume, float seconds)
    {
        // The fade starts from the current level, so a fade that interrupts another continues from
        // where the first one stopped.
        float initial = track.Volume;
        float elapsed = 0;
        while (elapsed < seconds)
        {
            // Uses unscaled time, so fades still run while the time scale is 0.
            elapsed += Time.unscaledDeltaTime;
            track.Volume = Mathf.Lerp(initial, volume, elapsed / seconds);
            yield return null;
        }
        track.Volume = volume;
        track.fade = null;
    }
}
