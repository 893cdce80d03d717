/*
 * Caches the spline's length each time the component is enabled and exposes it read-only.
 */
using UnityEngine;

[RequireComponent(typeof(BezierSpline))]
public class TrackCurve : Piece
{
    public GameObject curvedTrack;
    public BezierSpline spline;

    private float length;

    public float Length
    {
        get { return length; }
    }

    private void OnEnable()
    {
        length = spline.GetLength(3);
    }
}
