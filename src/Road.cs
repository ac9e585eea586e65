/*
 * Holds a path Point for this road piece and draws a given mesh as a translucent blue wireframe
 * gizmo at the object's world transform.
 */
using JalroRen.PathsTool;
using UnityEngine;

public class Road : MonoBehaviour
{
    [SerializeField] private Point pathPoint;

    public Point GetPathPoint()
    {
        return pathPoint;
    }

    public void SetPathPoint(Point pathPoint)
    {
        this.pathPoint = pathPoint;
    }

    public void DrawGizmos(Mesh mesh)
    {
        Gizmos.color = new Color(0, 0, 1, 0.5f);
        Gizmos.DrawWireMesh(mesh, transform.position, transform.rotation, transform.lossyScale);
    }
}
