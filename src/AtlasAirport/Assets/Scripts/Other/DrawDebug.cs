/*
 * Draws wireframe boxes as Debug lines that last one frame. DrawBoxCastBox shows a box cast as its
 * start box, its end box and a line between their centres.
 */
using UnityEngine;

public static class DrawDebug
{
    public static void DrawBoxCastBox(Vector3 origin, Vector3 halfExtents, Quaternion orientation, Vector3 direction, float distance, Color color)
    {
        Vector3 end = origin + direction.normalized * distance;
        DrawBox(origin, halfExtents, orientation, color);
        DrawBox(end, halfExtents, orientation, color);
        Debug.DrawLine(origin, end, color);
    }

    public static void DrawBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, Color color)
    {
        Vector3[] corners = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            // Bits 0, 1 and 2 of i choose the sign on x, y and z. For example, corner 5 (binary
            // 101) is (+x, -y, +z).
            Vector3 sign = new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1);
            corners[i] = center + orientation * Vector3.Scale(halfExtents, sign);
        }

        for (int i = 0; i < 8; i++)
        {
            for (int bit = 1; bit < 8; bit <<= 1)
            {
                // Edges join corners that differ in exactly one bit. Drawing only from the corner
                // with that bit clear draws each of the 12 edges once.
                if ((i & bit) == 0)
                {
                    Debug.DrawLine(corners[i], corners[i | bit], color);
                }
            }
        }
    }
}
