/*
 * Gates player input on the level: SetInteractable switches the Build and Squasher components on
 * this object together, and StartIntro turns them off for a given number of seconds before turning
 * them on. A direct SetInteractable call cancels a pending intro, so the later call wins.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Level))]
public class Game : MonoBehaviour
{
    // The camera's rotation while the level is being edited.
    public Vector3 editCameraRotation;

    Build build;
    Squasher squasher;
    Coroutine intro;

    public Vector3 EditCameraRotation
    {
        get { return editCameraRotation; }
    }

    void Awake()
    {
        build = GetComponent<Build>();
        squasher = GetComponent<Squasher>();
    }

    public void SetInteractable(bool interactable)
    {
        if (intro != null)
        {
            StopCoroutine(intro);
            intro = null;
        }
        build.enabled = interactable;
        squasher.enabled = interactable;
    }

    public void StartIntro(float seconds)
    {
        SetInteractable(false);
        intro = StartCoroutine(Intro(seconds));
    }

    IEnumerator Intro(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        // The handle is cleared first so SetInteractable does not stop the coroutine that is
        // calling it.
        intro = null;
        SetInteractable(true);
    }
}
