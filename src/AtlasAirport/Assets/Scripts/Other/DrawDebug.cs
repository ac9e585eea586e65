using UnityEngine;

public static class DrawDebug
{
    /// <summary>
    /// Draws the box of a Physics.BoxCast at its start and at its end, joined corner to corner.
    /// </summary>
    public static void DrawBoxCastBox(Vector3 origin, Vector3 halfExtents, Quaternion orientation, Vector3 direction, float distance, Color color)
    {
        Vector3 end = origin + direction.normalized * distance;
        for (int i = 0; i < 8; i++)
        {
            Vector3 corner = orientation * Vector3.Scale(halfExtents, Corner(i));
            Debug.DrawLine(origin + corner, end + corner, color);
            for (int axis = 1; axis < 8; axis <<= 1)
            {
                if ((i & axis) != 0)
                    continue;

                Vector3 next = orientation * Vector3.Scale(halfExtents, Corner(i | axis));
                Debug.DrawLine(origin + corner, origin + next, color);
                Debug.DrawLine(end + corner, end + next, color);
            }
        }
    }

    private static Vector3 Corner(int i)
    {
        return new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1);
    }
}
