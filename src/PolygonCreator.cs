/*
 * In Start, turns each child's world position, in child order, into a 2D polygon vertex; Polygon
 * stays null until then.
 */
using JalroRen.MathSpace;
using UnityEngine;

public class PolygonCreator : MonoBehaviour
{
    public Vector2[] Polygon { get; private set; }

    void Start()
    {
        Polygon = new Vector2[transform.childCount];
        for (int i = 0; i < transform.childCount; i++)
        {
            Polygon[i] = Math.VecThreeToVecTwo(transform.GetChild(i).position);
        }
    }
}
