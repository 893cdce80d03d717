/*
 * Each frame, after other updates, sets this camera's orthographic size, position and rotation to
 * a target: the parent's pose when there is a parent, otherwise the pose captured in Awake. When a
 * source camera is set, each value is blended from that camera toward the target, so a blend of 1
 * gives the target and 0 the source.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class BlendCamera : MonoBehaviour
{
    public Camera from;
    public float sizeBlend = 1;
    public float positionBlend = 1;
    public float rotationBlend = 1;

    private Camera ownCamera;
    private float size;
    private Vector3 position;
    private Quaternion rotation;

    void Awake()
    {
        ownCamera = GetComponent<Camera>();
        size = ownCamera.orthographicSize;
        position = transform.position;
        rotation = transform.rotation;
    }

    void LateUpdate()
    {
        var parent = transform.parent;
        var targetSize = size;
        var targetPosition = parent ? parent.position : position;
        var targetRotation = parent ? parent.rotation : rotation;
        if (from)
        {
            // Lerp clamps the blend to 0..1; a source size of 8, own size 4 and sizeBlend 0.25
            // give 7.
            targetSize = Mathf.Lerp(from.orthographicSize, targetSize, sizeBlend);
            targetPosition = Vector3.Lerp(from.transform.position, targetPosition, positionBlend);
            targetRotation = Quaternion.Slerp(from.transform.rotation, targetRotation, rotationBlend);
        }
        ownCamera.orthographicSize = targetSize;
        transform.position = targetPosition;
        transform.rotation = targetRotation;
    }
}
