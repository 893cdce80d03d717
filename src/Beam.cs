/*
 * Grows and shrinks a beam transform with coroutines, between initialScale and the scale it had at
 * Awake. StartTransition stops any running transition first, so only one runs at a time. AnimateIn
 * shows the beam and eases its scale up with a bounce. AnimateOut waits for an optional delay,
 * eases the scale back down, then hides the beam. Disabling the component stops any transition
 * mid-way.
 */
using UnityEngine;

public class Beam : MonoBehaviour {
    public Transform beam;
    public Renderer beamRenderer;
    public float duration;
    public Vector3 initialScale;

    private Vector3 idealScale;
    private System.Collections.IEnumerator transition;

    private void Awake() {
        idealScale = beam.localScale;
    }

    private void OnDisable() {
        StopTransition();
    }

    public void SetMaterial(Material material) {
        beamRenderer.sharedMaterial = material;
    }

    public void AnimateIn() {
        Show();
        StartTransition(AnimateInTransition());
    }

    public void AnimateOut(float delay = 0) {
        StartTransition(AnimateOutTransition(delay));
    }

    public void Show() {
        beam.gameObject.SetActive(true);
        ResetToIdealScale();
    }

    public void Hide() {
        beam.gameObject.SetActive(false);
    }

    private void ResetToIdealScale() {
        beam.localScale = idealScale;
    }

    private System.Collections.IEnumerator AnimateInTransition() {
        var elapsed = 0f;
        // Elapsed can pass duration on the last frame, so t may go over 1. The assignment after
        // the loop snaps to the exact end scale. A zero duration skips the loop.
        while(elapsed < duration) {
            elapsed += Time.deltaTime;

            var t = elapsed / duration;
            beam.localScale = Vector3.Lerp(initialScale, idealScale, Easing.Bounce.In(t));
            yield return null;
        }
        beam.localScale = idealScale;
    }

    private System.Collections.IEnumerator AnimateOutTransition(float delay) {
        // WaitForSeconds uses scaled time, like the Time.deltaTime steps below.
        if(delay > 0) yield return new WaitForSeconds(delay);

        var elapsed = 0f;
        while(elapsed < duration) {
            elapsed += Time.deltaTime;

            var t = elapsed / duration;
            beam.localScale = Vector3.Lerp(idealScale, initialScale, Easing.Cubic.In(t));
            yield return null;
        }
        beam.localScale = initialScale;
        Hide();
    }

    private void StartTransition(System.Collections.IEnumerator coroutine) {
        StopTransition();
        // Keeping the enumerator lets StopTransition stop this run later.
        StartCoroutine(transition = coroutine);
    }

    private void StopTransition() {
        if(transition != null) StopCoroutine(transition);
        transition = null;
    }
}
