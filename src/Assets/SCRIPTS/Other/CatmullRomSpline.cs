/*
 * Evaluates a uniform Catmull-Rom curve through evenly spaced samples, treating position as a
 * fractional array index; GetValue picks four neighbouring samples, repeating the end sample at
 * either boundary, and Interpolate evaluates the cubic between the middle two.
 */
using UnityEngine;

public class CatmullRomSpline
{
    private readonly float[] values;

    public CatmullRomSpline(float[] values)
    {
        this.values = values;
    }

    public float GetValue(float position)
    {
        // At least three values are needed, since the alpha == 0 branch reads values[2].
        position = Mathf.Clamp(position, 0f, values.Length - 1);

        int alpha = (int)Mathf.Floor(position);

        if (alpha == 0)
            return Interpolate(
                values[0],
                values[0],
                values[1],
                values[2],
                position - alpha);
        else if (alpha >= values.Length - 2)
        {
            // Pulling alpha back to Length-2 makes the last index evaluate as t = 1 on the final
            // segment: with 5 values and position 4, alpha becomes 3, t = 1, and the result is
            // values[4].
            alpha = values.Length - 2;

            return Interpolate(
                values[alpha - 1],
                values[alpha],
                values[alpha + 1],
                values[alpha + 1],
                position - alpha);
        }

        return Interpolate(
            values[alpha - 1],
            values[alpha],
            values[alpha + 1],
            values[alpha + 2],
            position - alpha);
    }

    private static float Interpolate(float p0, float p1, float p2, float p3, float t)
    {
        // Each tangent is half the difference of a point's two neighbours.
        float v0 = (p2 - p0) / 2;
        float v1 = (p3 - p1) / 2;

        float t2 = t * t;
        float t3 = t2 * t;

        return (2 * p1 - 2 * p2 + v0 + v1) * t3 + (-3 * p1 + 3 * p2 - 2 * v0 - v1) * t2 + v0 * t + p1;
    }
}
