/*
 * Builds a static graph from every Point and PointsConnection in the loaded scenes and answers
 * shortest-path queries over it. CreatePathsGraph must run first: it fills the shared nodes
 * dictionary and gives each Node a list of the NodeConnections that can be travelled away from it.
 * Each search resets all nodes, relaxes distances through a FIFO queue until the queue is empty,
 * then follows previousNode links back from the target. It turns each travelled connection into a
 * PathElement whose Bezier curve runs in the direction of travel. Node and NodeConnection hold the
 * adjacency and the per-search state, and PathElement is the serializable result handed to
 * callers.
 */
using JalroRen.PathsTool;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Pathfinding : MonoBehaviour
{
    /// <summary>
    /// Keyed by scene Point. It stays null until CreatePathsGraph runs, and every search reads and
    /// overwrites the Node state stored here.
    /// </summary>
    private static Dictionary<Point, Node> nodes;
    /// <summary>
    /// Rebuilds the graph from scratch and replaces the old dictionary, so it has to run again
    /// after Points or connections are added or removed.
    /// </summary>
    public static void CreatePathsGraph()
    {
        nodes = new Dictionary<Point, Node>();
        // Passing true includes inactive objects, so disabled Points still become nodes.
        Point[] points = FindObjectsOfType<Point>(true);
        PointsConnection[] conns;

        for (int i = 0; i < points.Length; i++)
        {
            nodes.Add(points[i], new Node(points[i]));
        }
        conns = FindObjectsOfType<PointsConnection>(true);

        for (int i = 0; i < conns.Length; i++)
        {
            // A connection is stored only on the node it can be left from: FirstToSecond on
            // firstPoint, SecondToFirst on secondPoint, and Both on each. The inverted flag is set
            // when travel goes from second to first.
            switch (conns[i].Direction)
            {
                case ConnectionDirection.FirstToSecond:
                    // If either end point has no node, the dictionary indexer throws
                    // KeyNotFoundException. Here the exception is swallowed and the connection is
                    // skipped; in the other two cases it propagates.
                    try
                    {
                        nodes[conns[i].firstPoint].NodeConnections.Add(new NodeConnection(conns[i], false, nodes[conns[i].firstPoint], nodes[conns[i].secondPoint]));
                    }
                    catch { }
                    break;
                case ConnectionDirection.SecondToFirst:
                    nodes[conns[i].secondPoint].NodeConnections.Add(new NodeConnection(conns[i], true, nodes[conns[i].firstPoint], nodes[conns[i].secondPoint]));
                    break;
                case ConnectionDirection.Both:
                    nodes[conns[i].firstPoint].NodeConnections.Add(new NodeConnection(conns[i], false, nodes[conns[i].firstPoint], nodes[conns[i].secondPoint]));
                    nodes[conns[i].secondPoint].NodeConnections.Add(new NodeConnection(conns[i], true, nodes[conns[i].firstPoint], nodes[conns[i].secondPoint]));
                    break;
            }
        }
    }


    /// <summary>
    /// Runs the same search as GetPath, without blocked points, synchronously on the calling
    /// thread. Instead of returning the result it passes onComplete to
    /// UnityAsyncConnector.RegisterAction, and the callback receives an empty list, not null, when
    /// no path exists.
    /// </summary>
    public static void GetPathAsync(Point startPoint, Point endPoint, Action<List<PathElement>> onComplete)
    {
        // Clears the distances and back-links left by the previous search; stale short distances
        // would otherwise stop relaxation.
        foreach (Node n in nodes.Values)
        {
            n.Reset();
        }

        bool pathFound = false;
        // Both points must be nodes of the current graph, or the indexer throws
        // KeyNotFoundException.
        Node start = nodes[startPoint], target = nodes[endPoint];
        // Each entry holds the node to reach, the node it is reached from and the connection used,
        // so the distance is computed when the entry is dequeued, not when it is queued.
        Queue<Triple<Node, Node, NodeConnection>> queue = new Queue<Triple<Node, Node, NodeConnection>>();
        for (int i = 0; i < start.NodeConnections.Count; i++)
        {
            queue.Enqueue(new Triple<Node, Node, NodeConnection>(start.NodeConnections[i].GetSecondNode(start), start, start.NodeConnections[i]));
        }
        // This is set after the start's neighbours are queued, which works because distances are
        // only read on dequeue. With non-negative connection distances no entry beats 0, so start
        // is never re-expanded, and when start equals end no path is found.
        start.distanceToReach = 0;


        while (queue.Count > 0)
        {
            Triple<Node, Node, NodeConnection> currentTriple = queue.Dequeue();
            Node currentNodeToCheck = currentTriple.key;
            Node currentPreviousNode = currentTriple.value;
            NodeConnection currentConnection = currentTriple.value2;

            float distanceToCheck = currentPreviousNode.distanceToReach + currentConnection.PointsConnection.Distance;
            // This is label-correcting relaxation: a node can be improved and re-expanded several
            // times, and the loop runs until the queue is empty, so the final distance is the
            // shortest over all discovered routes. Example: with A→T costing 10 and A→B→T costing
            // 3+4, T is first set to 10 and then lowered to 7 when the B→T entry is dequeued.
            if (distanceToCheck < currentNodeToCheck.distanceToReach)
            {
                currentNodeToCheck.distanceToReach = distanceToCheck;
                currentNodeToCheck.previousNode = currentPreviousNode;
                currentNodeToCheck.previousConnection = currentConnection;
                // The target is recorded but never expanded, because routes through it cannot
                // shorten the distance to it; later entries can still lower that distance.
                if (currentNodeToCheck == target)
                {
                    pathFound = true;
                    continue;
                }
                for (int i = 0; i < currentNodeToCheck.NodeConnections.Count; i++)
                {
                    queue.Enqueue(new Triple<Node, Node, NodeConnection>(currentNodeToCheck.NodeConnections[i].GetSecondNode(currentNodeToCheck), currentNodeToCheck, currentNodeToCheck.NodeConnections[i]));
                }
            }
        }
        if (pathFound)
        {
            List<PathElement> path = new List<PathElement>();
            float sumDistance = 0f;
            Node currentNode = target;


            // Walks the back-links from target to start. Each step emits the connection that led
            // into currentNode, so the list is built end-first.
            while (currentNode != start)
            {
                // InvertedDirection means the connection is travelled from second to first, so
                // endpoints and tangents are swapped to keep the curve running from the previous
                // node to currentNode; the element's Point is the node where the segment ends.
                if (currentNode.previousConnection.InvertedDirection)
                    path.Add(new PathElement(new BezierCurve(currentNode.previousConnection.PointsConnection.secondPoint.transform.position,
                                                             currentNode.previousConnection.PointsConnection.secondPointTangent.transform.position,
                                                             currentNode.previousConnection.PointsConnection.firstPointTangent.transform.position,
                                                             currentNode.previousConnection.PointsConnection.firstPoint.transform.position),
                                                             currentNode.previousConnection.PointsConnection.speedMod, currentNode.previousConnection.PointsConnection.AccelerationMod, currentNode.previousConnection.PointsConnection.BreakingMod,
                                                             currentNode.Point));
                else
                    path.Add(new PathElement(new BezierCurve(currentNode.previousConnection.PointsConnection.firstPoint.transform.position,
                                                             currentNode.previousConnection.PointsConnection.firstPointTangent.transform.position,
                                                             currentNode.previousConnection.PointsConnection.secondPointTangent.transform.position,
                                                             currentNode.previousConnection.PointsConnection.secondPoint.transform.position),
                                                             currentNode.previousConnection.PointsConnection.speedMod, currentNode.previousConnection.PointsConnection.AccelerationMod, currentNode.previousConnection.PointsConnection.BreakingMod,
                                                             currentNode.Point));


                currentNode = currentNode.previousNode;
                sumDistance += path[path.Count - 1].BezierCurve.Distance;
            }

            // After the reverse, element 0 ends at the first point after start, and the start
            // point is not the Point of any element.
            path.Reverse();
            UnityAsyncConnector.RegisterAction(() => onComplete(path));
        }
        else
        {
            LogCreator.UnityLogWarning($"Nie znaleziono ścieżki między punktami: {startPoint.name} i {endPoint.name}");
            UnityAsyncConnector.RegisterAction(() => onComplete(new List<PathElement>()));
        }


    }
    /// <summary>
    /// Returns path between given points
    /// </summary>
    /// <param name="blockedPoints">Points will not be included in the path, even if it needs them to connect 2 given points</param>
    public static List<PathElement> GetPath(Point startPoint, Point endPoint, List<Point> blockedPoints = null, Action<List<PathElement>> onComplete = null)
    {
        // Works like GetPathAsync but takes an optional blocked set and returns the path directly,
        // or null after a warning when the end cannot be reached.
        foreach (Node n in nodes.Values)
        {
            n.Reset();
        }

        bool pathFound = false;
        Node start = nodes[startPoint], target = nodes[endPoint];
        Queue<Triple<Node, Node, NodeConnection>> queue = new Queue<Triple<Node, Node, NodeConnection>>();
        for (int i = 0; i < start.NodeConnections.Count; i++)
        {
            queue.Enqueue(new Triple<Node, Node, NodeConnection>(start.NodeConnections[i].GetSecondNode(start), start, start.NodeConnections[i]));
        }
        start.distanceToReach = 0;


        while (queue.Count > 0)
        {
            Triple<Node, Node, NodeConnection> currentTriple = queue.Dequeue();
            Node currentNodeToCheck = currentTriple.key;
            Node currentPreviousNode = currentTriple.value;
            NodeConnection currentConnection = currentTriple.value2;

            // A blocked node is dropped when dequeued, so it never gets a distance and is never
            // expanded, and a blocked end point always gives no path. The start is not checked, so
            // its connections are still followed. Contains scans the list for every dequeued
            // entry.
            if (blockedPoints != null && blockedPoints.Contains(currentNodeToCheck.Point))
                continue;

            float distanceToCheck = currentPreviousNode.distanceToReach + currentConnection.PointsConnection.Distance;
            if (distanceToCheck < currentNodeToCheck.distanceToReach)
            {
                currentNodeToCheck.distanceToReach = distanceToCheck;
                currentNodeToCheck.previousNode = currentPreviousNode;
                currentNodeToCheck.previousConnection = currentConnection;
                if (currentNodeToCheck == target)
                {
                    pathFound = true;
                    continue;
                }
                for (int i = 0; i < currentNodeToCheck.NodeConnections.Count; i++)
                {
                    queue.Enqueue(new Triple<Node, Node, NodeConnection>(currentNodeToCheck.NodeConnections[i].GetSecondNode(currentNodeToCheck), currentNodeToCheck, currentNodeToCheck.NodeConnections[i]));
                }
            }
        }
        if (pathFound)
        {
            List<PathElement> path = new List<PathElement>();
            float sumDistance = 0f;
            Node currentNode = target;


            while (currentNode != start)
            {
                if (currentNode.previousConnection.InvertedDirection)
                    path.Add(new PathElement(new BezierCurve(currentNode.previousConnection.PointsConnection.secondPoint.transform.position,
                                                             currentNode.previousConnection.PointsConnection.secondPointTangent.transform.position,
                                                             currentNode.previousConnection.PointsConnection.firstPointTangent.transform.position,
                                                             currentNode.previousConnection.PointsConnection.firstPoint.transform.position),
                                                             currentNode.previousConnection.PointsConnection.speedMod, currentNode.previousConnection.PointsConnection.AccelerationMod, currentNode.previousConnection.PointsConnection.BreakingMod,
                                                             currentNode.Point));
                else
                    path.Add(new PathElement(new BezierCurve(currentNode.previousConnection.PointsConnection.firstPoint.transform.position,
                                                             currentNode.previousConnection.PointsConnection.firstPointTangent.transform.position,
                                                             currentNode.previousConnection.PointsConnection.secondPointTangent.transform.position,
                                                             currentNode.previousConnection.PointsConnection.secondPoint.transform.position),
                                                             currentNode.previousConnection.PointsConnection.speedMod, currentNode.previousConnection.PointsConnection.AccelerationMod, currentNode.previousConnection.PointsConnection.BreakingMod,
                                                             currentNode.Point));


                currentNode = currentNode.previousNode;
                sumDistance += path[path.Count - 1].BezierCurve.Distance;
            }

            path.Reverse();
            return path;
        }

        LogCreator.UnityLogWarning($"Nie znaleziono ścieżki między punktami: {startPoint.name} i {endPoint.name}");

        return null;
    }
    /// <summary>
    /// Chains single-leg searches through consecutive points, for example joining A→B and B→C for
    /// [A, B, C]. Each leg resets the graph, so every leg is the shortest on its own. Any
    /// unreachable leg makes the whole result null, and fewer than two points give an empty list.
    /// </summary>
    public static List<PathElement> GetPath(List<Point> pointsIncluded, List<Point> blockedPoints = null)
    {
        List<PathElement> pE = new List<PathElement>();
        List<PathElement> temp = new List<PathElement>();
        for (int i = 0; i < pointsIncluded.Count - 1; i++)
        {
            temp = GetPath(pointsIncluded[i], pointsIncluded[i + 1], blockedPoints);
            if (temp == null)
                return null;

            pE.AddRange(temp);
        }
        return pE;
    }
    /// <summary>
    /// Compares point.Equals against each element's Point, so a path's start point is found only if
    /// some element also ends there; point must not be null.
    /// </summary>
    public static bool HasPoint(Point point, List<PathElement> path)
    {
        foreach (PathElement p in path)
        {
            if (point.Equals(p.Point))
                return true;
        }
        return false;
    }

    /// <summary>
    /// A single shared no-op IEditPath instance, created together with the class.
    /// </summary>
    public static EditPath_NullImplement EditPath_NullImplement { get; private set; } = new EditPath_NullImplement();
}
/// <summary>
/// Search record for one Point. Its adjacency list is fixed when the graph is built, while the
/// three public fields are scratch state that every search overwrites.
/// </summary>
public class Node
{
    public Point Point { get; private set; }
    /// <summary>
    /// Connections leading FROM Node. Connections leading TO Node are owned by another Node.
    /// </summary>
    public List<NodeConnection> NodeConnections { get; private set; }
    /// <summary>
    /// float.MaxValue marks a node as unreached, and any finite route beats it on the first
    /// relaxation.
    /// </summary>
    public float distanceToReach;
    public Node previousNode;
    /// <summary>
    /// The connection used to arrive from previousNode; path reconstruction reads it to build each
    /// curve.
    /// </summary>
    public NodeConnection previousConnection;

    public Node(Point point)
    {
        this.Point = point;

        NodeConnections = new List<NodeConnection>();

        distanceToReach = float.MaxValue;
        previousNode = null;
        previousConnection = null;
    }
    public void Reset()
    {
        distanceToReach = float.MaxValue;
        previousNode = null;
        previousConnection = null;
    }
}
/// <summary>
/// One direction of travel over a PointsConnection. node and node2 are always given as the first
/// and second point's nodes, so InvertedDirection alone records which way it runs.
/// </summary>
public class NodeConnection
{
    public PointsConnection PointsConnection { get; private set; }
    public bool InvertedDirection { get; private set; }

    private Node node, node2;
    public NodeConnection(PointsConnection pointsConnection, bool invertedDirection, Node node, Node node2)
    {
        this.PointsConnection = pointsConnection;
        this.InvertedDirection = invertedDirection;
        this.node = node;
        this.node2 = node2;
    }
    /// <summary>
    /// Returns the opposite end. Any argument other than node, including node2 or an unrelated
    /// node, yields node.
    /// </summary>
    public Node GetSecondNode(Node node)
    {
        if (node == this.node)
            return node2;
        return this.node;
    }
}
/// <summary>
/// A serializable route segment made of a curve, movement modifiers and a Point; Pathfinding
/// records the Point where the segment ends.
/// </summary>
[System.Serializable]
public class PathElement
{
    [field: SerializeField] public BezierCurve BezierCurve { get; private set; }
    [field: SerializeField] public float SpeedMod { get; set; }
    /// <summary>
    /// Stays -1 under the three-argument constructor; only the five-argument constructor copies
    /// connection modifiers in.
    /// </summary>
    [field: SerializeField] public float AccelerationMod { get; set; } = -1f;
    [field: SerializeField] public float BreakingMod { get; set; } = -1f;
    [field: SerializeField] public Point Point { get; private set; }

    public PathElement(BezierCurve bezierCurve, float speedMod, Point point)
    {
        BezierCurve = bezierCurve;
        SpeedMod = speedMod;
        Point = point;
    }
    public PathElement(BezierCurve bezierCurve, float speedMod, float accMod, float breakingMod, Point point)
    {
        BezierCurve = bezierCurve;
        SpeedMod = speedMod;

        AccelerationMod = accMod;
        BreakingMod = breakingMod;

        Point = point;
    }
}
