using System.Collections.Generic;
using UnityEngine;

namespace Splines
{
    /// <summary>A point of a spline: follows the transform it was made from.</summary>
    public class SplineNode
    {
        public SplineNode(Transform transform)
        {
            Transform = transform;
        }

        public Transform Transform { get; private set; }

        public Vector3 Position => Transform.position;
    }

    /// <summary>The line that draws a cable through the points of its sections.</summary>
    public class Spline : MonoBehaviour
    {
        public List<SplineNode> nodes = new List<SplineNode>();

        public void Clear()
        {
            nodes.Clear();
        }

        public void AddNode(SplineNode node)
        {
            nodes.Add(node);
        }

        public void InsertNode(int index, SplineNode node)
        {
            nodes.Insert(index, node);
        }

        public void SwapNode(int index, SplineNode node)
        {
            nodes[index] = node;
        }

        public void UpdateNode(int index, SplineNode node)
        {
            nodes[index] = node;
        }
    }
}
