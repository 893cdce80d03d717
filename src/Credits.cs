using UnityEngine;

public class Credits : MonoBehaviour
{
    public static bool warp;

    public CanvasGroup buttons;
    public CanvasGroup text;
    public Locomotive locomotive;
    public Carriage[] carriages;
    public float warpDistance = 10;

    // The train skips the first stretch of its ride and appears further along the credits curve.
    public void SetupWarp()
    {
        FindObjectOfType<MoveTrainAlongSpline>().distance += warpDistance;
    }
}
