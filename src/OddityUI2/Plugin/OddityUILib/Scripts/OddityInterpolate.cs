/*
 * Function maps a Type to its easing function and returns Linear for Linear and for any value not
 * listed. Each easing maps 0 to 0 and 1 to 1.
 */
using UnityEngine;

//Easing functions (InterpolationFn) and interpolation: start + (end - start) * fn(t)
public class OddityInterpolate
{
    public enum Type
    {
        Linear,
        EaseSquareIn,
        EaseSquareInOut,
        EaseCubicInOut,
    }

    public static InterpolationFn Function(Type type)
    {
        switch (type)
        {
            case Type.EaseSquareIn:
                return EaseSquareIn;
            case Type.EaseSquareInOut:
                return EaseSquareInOut;
            case Type.EaseCubicInOut:
                return EaseCubicInOut;
        }
        return Linear;
    }

    public static float Linear(float t)
    {
        return t;
    }

    public static float EaseSquareIn(float t)
    {
        return t * t;
    }

    public static float EaseSquareInOut(float t)
    {
        // t 0.25 gives 0.125 and t 0.75 gives 0.875; the two halves meet at 0.5.
        return (t < 0.5f) ? 2.0f * t * t : 1.0f - 2.0f * (1.0f - t) * (1.0f - t);
    }

    public static float EaseCubicInOut(float t)
    {
        // t 0.25 gives 0.0625, so the curve is slower at the ends than the square curve.
        return (t < 0.5f) ? 4.0f * t * t * t : 1.0f - 4.0f * (1.0f - t) * (1.0f - t) * (1.0f - t);
    }

    /// <summary>
    /// t is not clamped here, so values beyond 0 or 1 extrapolate.
    /// </summary>
    public static float Interpolate(float t, float start, float end, InterpolationFn fn)
    {
        return start + (end - start) * fn(t);
    }

    public static Vector3 Interpolate(float t, Vector3 start, Vector3 end, InterpolationFn fn)
    {
        return start + (end - start) * fn(t);
    }
}
