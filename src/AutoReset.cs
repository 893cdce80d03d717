/*
 * Watches the mouse and, once the player has clicked, starts a countdown in unscaled time whenever
 * the button is up and the pointer is still. For the last visibleTime seconds it shows a warning
 * and plays a sound each time the whole second changes. It then clears progress and shows the
 * title screen. Any click or pointer movement cancels the countdown and hides the warning.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class AutoReset : MonoBehaviour
{
    void OnEnable() {
        // Idle time is not counted until the first click, so an untouched title screen never
        // resets.
        hasPressedMouseButtonSinceReset = false;
        StopCountDown();
    }

    void OnDisable() {
        StopCountDown();
    }

    void Update() {
        if(Input.GetMouseButtonDown(0)) {
            StopCountDown();
            hasPressedMouseButtonSinceReset = true;
        } else if(Input.GetMouseButtonUp(0)) {
            StartCountDown();
        } else if(hasPressedMouseButtonSinceReset) {
            if(!Input.GetMouseButton(0)) {
                Vector2 mousePosition = Input.mousePosition;
                // Movement cancels the countdown, and the next still frame restarts it from the
                // full totalTime.
                if(mousePosition != previousMousePosition) {
                    if(countDown != null) {
                        StopCountDown();
                    }

                    previousMousePosition = mousePosition;
                } else if(countDown == null) {
                    StartCountDown();
                }
            }
        }
    }

    void StopCountDown() {
        if(countDown != null) {
            StopCoroutine(countDown);
            countDown = null;
        }

        background.gameObject.SetActive(false);
        text.gameObject.SetActive(false);
    }

    void StartCountDown() {
        StopCountDown();
        // The enumerator is kept so StopCoroutine can cancel this exact run.
        StartCoroutine(countDown = CountDownToReset());
        previousMousePosition = Input.mousePosition;
    }

    IEnumerator CountDownToReset() {
        float time = totalTime;
        while(time > visibleTime) {
            // Unscaled time keeps the countdown running even when Time.timeScale is zero.
            time -= Time.unscaledDeltaTime;
            yield return null;
        }

        background.gameObject.SetActive(true);
        text.gameObject.SetActive(true);

        {
            // Starting at infinity makes the first visible frame always update the text and play
            // the sound.
            float previousDisplayTime = float.PositiveInfinity;
            while(time > 0) {
                // With totalTime 10 and visibleTime 3, about 7 seconds pass silently, then 3, 2
                // and 1 each appear once with a sound.
                float displayTime = Mathf.Ceil(time);
                if(displayTime != previousDisplayTime) {
                    text.text = string.Format(resetWarning, displayTime);
                    sounds.Play(sounds.demo_auto_reset_prompt, audio);

                    previousDisplayTime = displayTime;
                }

                time -= Time.unscaledDeltaTime;
                yield return null;
            }
        }

        // This hides the warning and clears countDown before the reset.
        StopCountDown();
        ResetProgress();
    }

    void ResetProgress() {
        progress.Clear();
        controller.ShowTitleScreen();
        // No new countdown can start until the player clicks again.
        hasPressedMouseButtonSinceReset = false;
    }

    public AudioSource audio;
    public FatController controller;
    public Progress progress;
    public Sounds sounds;

    public Image background;
    public Text text;

    public float totalTime;
    public float visibleTime;

    public string resetWarning;

    IEnumerator countDown;
    bool hasPressedMouseButtonSinceReset;
    Vector2 previousMousePosition;
}
