using UnityEngine;

public class TitleScreen : MonoBehaviour
{
    public static bool forceMultipleSlots;

    public CanvasGroup group;
    public RectTransform content;
    public RectTransform container;
    public GameObject[] slots;

    private Profiles profiles;

    void Start()
    {
        profiles = FindObjectOfType<Profiles>();
    }

    void Update()
    {
        // The first slot is always shown; the others once more than one profile is in use.
        bool multiple = forceMultipleSlots || profiles.Count > 1;
        for (int i = 1; i < slots.Length; i++)
            slots[i].SetActive(multiple);
    }
}
