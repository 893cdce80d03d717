/*
 * Listens to the scene's Squasher while enabled and reacts only when the squashed or unsquashed
 * transform is this object's own. It then cancels the Squasher's default sounds and calls an
 * overridable hook that does nothing here, so subclasses supply the actual sound.
 */
using UnityEngine;

public class PlaySquashedSounds : MonoBehaviour
{
    public Sounds sounds;

    protected Squasher squasher;

    private void OnEnable()
    {
        squasher = FindObjectOfType<Squasher>();
        squasher.onSquash.AddListener(OnSquash);
        squasher.onUnsquash.AddListener(OnUnsquash);
    }

    private void OnDisable()
    {
        squasher.onSquash.RemoveListener(OnSquash);
        squasher.onUnsquash.RemoveListener(OnUnsquash);
        squasher = null;
    }

    private void OnSquash(Transform squashed)
    {
        // Events arrive for every squashed object.
        if (squashed == transform)
        {
            squasher.CancelDefaultSounds();
            PlaySquashedSound();
        }
    }

    private void OnUnsquash(Transform unsquashed)
    {
        if (unsquashed == transform)
        {
            squasher.CancelDefaultSounds();
            PlayUnsquashedSound();
        }
    }

    protected virtual void PlaySquashedSound()
    {
    }

    protected virtual void PlayUnsquashedSound()
    {
    }
}
