/*
 * Mesh edge utilities: GetEdges turns a triangle index array into directed edges, FindBoundary
 * drops every edge shared by two triangles so only outline edges remain, and SortEdges chains
 * those so each edge ends where the next begins.
 */
using System.Collections.Generic;
using UnityEngine;

public static class EdgeHelpers
{
    public struct Edge
    {
        public int v1;

        public int v2;

        /// <summary>
        /// Offset of the triangle's first index in the index array, not the triangle count; the
        /// second triangle stores 3.
        /// </summary>
        public int triangleIndex;

        public Edge(int aV1, int aV2, int aIndex)
        {
            v1 = aV1;
            v2 = aV2;
            triangleIndex = aIndex;
        }
    }

    public static List<Edge> GetEdges(int[] aIndices)
    {
        List<Edge> res = new List<Edge>();

        for (int i = 0; i < aIndices.Length; i += 3)
        {
            int v1 = aIndices[i];
            int v2 = aIndices[i + 1];
            int v3 = aIndices[i + 2];
            res.Add(new Edge(v1, v2, i));
            res.Add(new Edge(v2, v3, i));
            res.Add(new Edge(v3, v1, i));
        }
        return res;
    }

    public static List<Edge> FindBoundary(this List<Edge> aEdges, Vector3[] verts)
    {
        List<Edge> res = new List<Edge>(aEdges);

        for (int i = res.Count - 1; i > 0; i--)
        {
            for (int j = i - 1; j >= 0; j--)
            {
                // Two triangles with consistent winding traverse a shared edge in opposite
                // directions, so edge i matches edge j when i's start sits on j's end and i's end
                // on j's start, within 0.01 units.
                if (Vector3.Distance(verts[res[i].v1], verts[res[j].v2]) < 0.01f && Vector3.Distance(verts[res[i].v2], verts[res[j].v1]) < 0.01f)
                {
                    // shared edge so remove both
                    res.RemoveAt(i);
                    // j is below i, so removing i first leaves j's index valid.
                    res.RemoveAt(j);
                    i--;
                    break;
                }
            }
        }
        return res;
    }

    public static List<Edge> SortEdges(this List<Edge> aEdges)
    {
        List<Edge> res = new List<Edge>(aEdges);

        for (int i = 0; i < res.Count - 2; i++)
        {
            Edge E = res[i];
            for (int j = i + 1; j < res.Count; j++)
            {
                Edge a = res[j];
                // Moves the edge that starts at E's end into slot i+1, e.g. (0,1),(2,0),(1,2)
                // becomes (0,1),(1,2),(2,0).
                if (E.v2 == a.v1)
                {
                    if (j == i + 1)
                        break;
                    res[j] = res[i + 1];
                    res[i + 1] = a;
                    break;
                }
            }
        }
        return res;
    }
}
