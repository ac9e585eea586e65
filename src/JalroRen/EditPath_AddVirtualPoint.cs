/*
 * Adds an extra segment that runs to or from a free position with no node in the graph. The
 * constructor fixes the position, the speed modifier and the connection style. Edit appends a
 * segment from the path's last Point to a newly created Point GameObject tagged VirtualPoint.
 * AddVirtualAsFirst overwrites the first element with a segment from a new virtual Point to that
 * element's Point. In both, the curve is a cubic Bezier whose inner control points lie 30% and 60%
 * of the way along the straight line, unless the Rounded style finds a
 * VirtualPointPredefiniedTangent under the real point.
 */
using JalroRen.PathsTool;
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen;

public class EditPath_AddVirtualPoint : IEditPath
{
    Vector3 virtualPointPos;
    float speedMod;
    VirtualPointConnectionType virtualPointConnectionType;
    /// <summary>
    /// speedMod defaults to 1 and the connection style to Rounded, and neither is validated.
    /// </summary>
    public EditPath_AddVirtualPoint(Vector3 virtualPointPos, float speedMod = 1f, VirtualPointConnectionType virtualPointConnectionType = VirtualPointConnectionType.Rounded)
    {
        this.virtualPointPos = virtualPointPos;
        this.speedMod = speedMod;
        this.virtualPointConnectionType = virtualPointConnectionType;
    }
    public void Edit(List<PathElement> path)
    {
        // The path must not be empty, or indexing Count - 1 throws ArgumentOutOfRangeException;
        // every call creates a new GameObject, and this class never destroys it.
        Point lastPoint = path[path.Count - 1].Point;
        Point virtualPoint = new GameObject("Virtual Point").AddComponent<Point>();
        // Unity throws if this tag is not defined in the project's tag list.
        virtualPoint.tag = "VirtualPoint";
        virtualPoint.transform.position = virtualPointPos;

        BezierCurve curve = null;
        switch (virtualPointConnectionType)
        {
            case VirtualPointConnectionType.Simple:
                // Both control points lie on the chord, so the segment is straight: from (0,0,0)
                // to (10,0,0) the control points are (3,0,0) and (6,0,0).
                curve = new BezierCurve(lastPoint.transform.position,
                        Vector3.Lerp(lastPoint.transform.position, virtualPointPos, 0.3f),
                        Vector3.Lerp(lastPoint.transform.position, virtualPointPos, 0.6f),
                        virtualPointPos);
                break;
            case VirtualPointConnectionType.Rounded:
                // GetComponentInChildren also searches lastPoint's own GameObject; a found tangent
                // becomes the first control point, so the curve leaves the real point in that
                // direction.
                VirtualPointPredefiniedTangent predefName = lastPoint.GetComponentInChildren<VirtualPointPredefiniedTangent>();
                if (predefName != null)
                {
                    curve = new BezierCurve(lastPoint.transform.position,
                        predefName.transform.position,
                        Vector3.Lerp(lastPoint.transform.position, virtualPointPos, 0.6f),
                        virtualPointPos);
                }
                else
                {
                    curve = new BezierCurve(lastPoint.transform.position,
                        Vector3.Lerp(lastPoint.transform.position, virtualPointPos, 0.3f),
                        Vector3.Lerp(lastPoint.transform.position, virtualPointPos, 0.6f),
                        virtualPointPos);
                }
                break;
            // Any other style falls back to the same straight curve as Simple.
            default:
                curve = new BezierCurve(lastPoint.transform.position,
                        Vector3.Lerp(lastPoint.transform.position, virtualPointPos, 0.3f),
                        Vector3.Lerp(lastPoint.transform.position, virtualPointPos, 0.6f),
                        virtualPointPos);
                break;
        }


        // The new element's Point is the virtual point, which is where this segment ends.
        PathElement element = new PathElement(curve, speedMod, virtualPoint);
        path.Add(element);
    }
    public void AddVirtualAsFirst(List<PathElement> path)
    {
        // This indexes element 0, so an empty path throws.
        Point firstPoint = path[0].Point;
        Point virtualPoint = new GameObject("Virtual Point").AddComponent<Point>();
        virtualPoint.tag = "VirtualPoint";
        virtualPoint.transform.position = virtualPointPos;

        BezierCurve curve = null;
        switch (virtualPointConnectionType)
        {
            case VirtualPointConnectionType.Simple:
                curve = new BezierCurve(virtualPointPos,
                        Vector3.Lerp(virtualPointPos, firstPoint.transform.position, 0.3f),
                        Vector3.Lerp(virtualPointPos, firstPoint.transform.position, 0.6f),
                        firstPoint.transform.position);
                break;
            case VirtualPointConnectionType.Rounded:
                // The tangent is taken from the real point but used as the control point next to
                // the virtual start.
                VirtualPointPredefiniedTangent predefName = firstPoint.GetComponentInChildren<VirtualPointPredefiniedTangent>();
                if (predefName != null)
                {
                    curve = new BezierCurve(virtualPointPos,
                        predefName.transform.position,
                        Vector3.Lerp(virtualPointPos, firstPoint.transform.position, 0.6f),
                        firstPoint.transform.position);
                }
                else
                {
                    curve = new BezierCurve(virtualPointPos,
                        Vector3.Lerp(virtualPointPos, firstPoint.transform.position, 0.3f),
                        Vector3.Lerp(virtualPointPos, firstPoint.transform.position, 0.6f),
                        firstPoint.transform.position);
                }
                break;
            default:
                curve = new BezierCurve(virtualPointPos,
                        Vector3.Lerp(virtualPointPos, firstPoint.transform.position, 0.3f),
                        Vector3.Lerp(virtualPointPos, firstPoint.transform.position, 0.6f),
                        firstPoint.transform.position);
                break;
        }


        PathElement element = new PathElement(curve, speedMod, virtualPoint);
        // This replaces the first element instead of inserting one, so the old first segment is
        // discarded and the path length stays the same; the element's Point is the virtual point,
        // where this curve starts rather than ends.
        path[0] = element;
    }
}
