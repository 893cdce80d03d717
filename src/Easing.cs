/*
 * Maps linear progress to eased progress. Every function clamps its input to 0..1 and returns 0 at
 * 0 and 1 at 1.
 */
using UnityEngine;

public static class Easing
{
    public static class Bounce
    {
        public static float In(float t)
        {
            // The input is reversed and the result subtracted from 1, which mirrors the bounce-out
            // curve so the bounces come at the start; at t 0 the last branch gives bounce 1 and so
            // 0.
            t = 1f - Mathf.Clamp01(t);
            float n = 7.5625f;
            float d = 2.75f;
            float bounce;
            if (t < 1f / d)
                bounce = n * t * t;
            else if (t < 2f / d)
                bounce = n * (t -= 1.5f / d) * t + 0.75f;
            else if (t < 2.5f / d)
                bounce = n * (t -= 2.25f / d) * t + 0.9375f;
            else
                bounce = n * (t -= 2.625f / d) * t + 0.984375f;
            return 1f - bounce;
        }
    }

    public static class Cubic
    {
        public static float In(float t)
        {
            t = Mathf.Clamp01(t);
            return t * t * t;
        }

        public static float Out(float t)
        {
            t = Mathf.Clamp01(t) - 1f;
            return t * t * t + 1f;
        }

        public static float InOut(float t)
        {
            t = Mathf.Clamp01(t);
            // Both branches give 0.5 at t 0.5, so the curve has no jump where it switches.
            return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(2f - 2f * t, 3f) / 2f;
        }
    }

    public static class Quadratic
    {
        public static float InOut(float t)
        {
            t = Mathf.Clamp01(t);
            return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
        }
    }
}
