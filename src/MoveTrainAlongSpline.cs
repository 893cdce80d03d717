/*
 * Moves a train along a Bezier spline every frame. distance grows by speed times frame time, the
 * locomotive is placed at distance, carriage i is placed spacing × (i + 1) behind it, and in
 * LateUpdate the camera rig follows the locomotive. Start measures the spline only once.
 */
using UnityEngine;

public class MoveTrainAlongSpline : MonoBehaviour
{
    public BezierSpline spline;
    public float speed = 1;
    public float spacing = 1;
    public float distance;
    public Locomotive locomotive;
    public Carriage[] carriages;
    public Vector3 cameraTargetOffset;
    public Transform cameraRig;

    private float length;

    void Start()
    {
        length = spline.GetLength(100);
    }

    void Update()
    {
        distance += speed * Time.deltaTime;
        Place(locomotive.transform, distance);
        for (int i = 0; i < carriages.Length; i++)
            Place(carriages[i].transform, distance - spacing * (i + 1));
    }

    void LateUpdate()
    {
        UpdateCamera();
    }

    void Place(Transform train, float along)
    {
        // Before the start of the curve, the train waits in line along its first direction.
        float t = Mathf.Clamp01(along / length);
        float step = 0.01f;
        // The heading comes from points 0.01 on either side of t, clamped to the ends; at t = 0 it
        // uses the points at 0 and 0.01.
        Vector3 direction = spline.GetPoint(Mathf.Min(t + step, 1)) - spline.GetPoint(Mathf.Max(t - step, 0));
        Vector3 position = spline.GetPoint(t);
        // With along = -2 the carriage sits 2 units back from the spline's start.
        if (along < 0)
            position += direction.normalized * along;
        train.position = position;
        if (direction.sqrMagnitude > 0)
            train.rotation = Quaternion.Euler(0, Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg, 0);
    }

    public void UpdateCamera()
    {
        cameraRig.position = locomotive.transform.position + cameraTargetOffset;
    }
}
