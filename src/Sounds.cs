/*
 * Asset listing the game's clips and timings, with helpers that play a clip on a given AudioSource
 * at the configured sounds volume. The Config is looked up on first use and cached; when the scene
 * has none, the volume falls back to 1.
 */
using UnityEngine;

public class Sounds : ScriptableObject
{
    public AudioClip music_menu;
    public AudioClip music_credits;
    public AudioClip train_going;
    public AudioClip levelselect_open_level;
    public AudioClip levelselect_unlocked_new_pack;
    public AudioClip menu_open;
    public AudioClip menu_close;
    public AudioClip menu_open_submenu;
    public AudioClip menu_close_submenu;
    public AudioClip button_click;
    public AudioClip demo_auto_reset_prompt;
    public AudioClip piece_squash;
    public AudioClip piece_unsquash;

    public float creditsMusicDelay;
    public float levelSelectToCreditsFadeDuration;
    public float creditsToLevelSelectFadeDuration;

    private Config config;

    float Volume()
    {
        if (!config)
            config = FindObjectOfType<Config>();
        return config ? config.SoundsVolume : 1f;
    }

    public void Play(AudioClip clip, AudioSource source)
    {
        source.PlayOneShot(clip, Volume());
    }

    public void Loop(AudioClip clip, AudioSource source, bool restart = true)
    {
        // With restart false, a clip that is already playing on the source goes on instead of
        // starting over.
        if (!restart && source.isPlaying && source.clip == clip)
            return;
        source.clip = clip;
        source.loop = true;
        source.volume = Volume();
        source.Play();
    }

    public void PlayAfter(AudioClip clip, AudioSource source, float delay)
    {
        // Unlike Play and Loop, this sets neither volume nor loop, so the source keeps whatever
        // settings it had.
        source.clip = clip;
        source.PlayDelayed(delay);
    }
}
