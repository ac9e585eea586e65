using UnityEngine;

/// <summary>Debug lines for physics queries, seen in the editor's scene view.</summary>
public static class DrawDebug
{
    /// <summary>The box at the start of a box cast and where it ends, joined at their corners.</summary>
    public static void DrawBoxCastBox(Vector3 origin, Vector3 halfExtents, Quaternion orientation, Vector3 direction, float distance, Color color)
    {
        Vector3 end = origin + direction.normalized * distance;
        Vector3[] start = BoxCorners(origin, halfExtents, orientation);
        Vector3[] finish = BoxCorners(end, halfExtents, orientation);
        DrawBox(start, color);
        DrawBox(finish, color);
        for (int i = 0; i < 8; i++)
            Debug.DrawLine(start[i], finish[i], color);
    }

    private static Vector3[] BoxCorners(Vector3 center, Vector3 halfExtents, Quaternion orientation)
    {
        Vector3[] corners = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            Vector3 sign = new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1);
            corners[i] = center + orientation * Vector3.Scale(halfExtents, sign);
        }
        return corners;
    }

    private static void DrawBox(Vector3[] corners, Color color)
    {
        for (int i = 0; i < 8; i++)
            for (int bit = 1; bit < 8; bit <<= 1)
                if ((i & bit) == 0)
                    Debug.DrawLine(corners[i], corners[i | bit], color);
    }
}
