/*
 * Coroutines that show or hide renderers around a scaled-time wait, and the world-space corners of
 * a box collider.
 */
using System.Collections;
using UnityEngine;

public static partial class Utility
{
    /// <summary>
    /// Shows first and then waits, so a caller yielding it resumes after the time.
    /// </summary>
    public static IEnumerator ShowCoroutine(Renderer[] renderers, float time)
    {
        foreach (Renderer renderer in renderers)
            renderer.enabled = true;
        yield return new WaitForSeconds(time);
    }

    /// <summary>
    /// Waits first; the renderers stay as they are until then.
    /// </summary>
    public static IEnumerator HideCoroutine(Renderer[] renderers, float time)
    {
        yield return new WaitForSeconds(time);
        foreach (Renderer renderer in renderers)
            renderer.enabled = false;
    }

    /// <summary>The eight world corners of a box collider.</summary>
    public static Vector3[] CalculateVertices(Transform transform, BoxCollider boxCollider)
    {
        Vector3 center = boxCollider.center;
        Vector3 half = boxCollider.size / 2f;
        Vector3[] vertices = new Vector3[8];
        int i = 0;
        // x, y and z each run −1 then 1, giving eight sign mixes with z changing fastest; index 0
        // is the (−,−,−) corner.
        for (int x = -1; x <= 1; x += 2)
            for (int y = -1; y <= 1; y += 2)
                for (int z = -1; z <= 1; z += 2)
                    vertices[i++] = transform.TransformPoint(center + Vector3.Scale(half, new Vector3(x, y, z)));
        return vertices;
    }
}
