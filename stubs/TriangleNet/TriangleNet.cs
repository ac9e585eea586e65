// Stand-in for Triangle.NET (TriangleNet.Geometry, .Meshing, .Topology, Mesh): triangulates a polygon's outline by
// ear clipping, then splits triangles larger than QualityOptions.MaximumArea at their longest edge.
// Triangles come out counter-clockwise in (x, y); z rides along with each vertex.
using System;
using System.Collections.Generic;
using System.Linq;
using TriangleNet.Geometry;
using TriangleNet.Meshing;
using TriangleNet.Topology;

namespace TriangleNet.Geometry
{
    public class Vertex
    {
        public double x, y, z;
        public int id;
        public Vertex() { }
        public Vertex(double x, double y) { this.x = x; this.y = y; }
    }

    public class Contour
    {
        public List<Vertex> Points { get; }
        public Contour(IEnumerable<Vertex> points) { Points = points.ToList(); }
    }

    public class Polygon
    {
        readonly List<Contour> outlines = new List<Contour>();

        /// <summary>Adds an outline (holes are not cut by the stand-in).</summary>
        public void Add(Contour contour, bool hole = false) { if (!hole) outlines.Add(contour); }

        /// <summary>
        /// The ConstraintOptions and QualityOptions.MinimumAngle are ignored. Ear clipping follows
        /// the outline's order and makes no constrained Delaunay triangulation and no minimum-angle
        /// refinement, both of which Triangle.NET gives; only MaximumArea has an effect.
        /// </summary>
        public IMesh Triangulate(ConstraintOptions options, QualityOptions quality)
        {
            var mesh = new Mesh();
            foreach (var c in outlines) mesh.AddOutline(c.Points, quality?.MaximumArea ?? 0);
            return mesh;
        }
    }
}

namespace TriangleNet.Meshing
{
    public interface IMesh { }

    public class ConstraintOptions { public bool ConformingDelaunay { get; set; } public bool Convex { get; set; } }

    public class QualityOptions { public double MinimumAngle { get; set; } public double MaximumArea { get; set; } }
}

namespace TriangleNet.Topology
{
    public class Triangle
    {
        public readonly Vertex[] vertices = new Vertex[3];
        internal double Area => Cross(vertices[0], vertices[1], vertices[2]) / 2;
        internal static double Cross(Vertex a, Vertex b, Vertex c) => (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
    }
}

namespace TriangleNet
{
    public class Mesh : IMesh
    {
        public readonly Dictionary<int, Vertex> vertices = new Dictionary<int, Vertex>();
        public readonly List<Triangle> triangles = new List<Triangle>();

        Vertex Add(double x, double y, double z)
        {
            var v = new Vertex(x, y) { z = z, id = vertices.Count };
            vertices[v.id] = v;
            return v;
        }

        internal void AddOutline(List<Vertex> outline, double maximumArea)
        {
            var ring = outline.Select(p => Add(p.x, p.y, p.z)).ToList();
            double signed = 0;
            for (int i = 0; i < ring.Count; i++) { var a = ring[i]; var b = ring[(i + 1) % ring.Count]; signed += a.x * b.y - b.x * a.y; }
            if (signed < 0) ring.Reverse();

            var pending = new Stack<Triangle>();
            while (ring.Count > 3)
            {
                int ear = -1;
                for (int i = 0; i < ring.Count && ear < 0; i++)
                {
                    Vertex a = ring[(i + ring.Count - 1) % ring.Count], b = ring[i], c = ring[(i + 1) % ring.Count];
                    if (Triangle.Cross(a, b, c) <= 0) continue;
                    bool empty = true;
                    foreach (var p in ring)
                        if (p != a && p != b && p != c && Triangle.Cross(a, b, p) >= 0 && Triangle.Cross(b, c, p) >= 0 && Triangle.Cross(c, a, p) >= 0) { empty = false; break; }
                    if (empty) ear = i;
                }
                if (ear < 0) ear = 0; // degenerate outline: cut anyway
                pending.Push(Make(ring[(ear + ring.Count - 1) % ring.Count], ring[ear], ring[(ear + 1) % ring.Count]));
                ring.RemoveAt(ear);
            }
            if (ring.Count == 3) pending.Push(Make(ring[0], ring[1], ring[2]));

            while (pending.Count > 0)
            {
                var t = pending.Pop();
                if (maximumArea <= 0 || t.Area <= maximumArea) { triangles.Add(t); continue; }
                int k = 0; double longest = -1;
                for (int i = 0; i < 3; i++)
                {
                    Vertex p = t.vertices[i], q = t.vertices[(i + 1) % 3];
                    double len = (p.x - q.x) * (p.x - q.x) + (p.y - q.y) * (p.y - q.y);
                    if (len > longest) { longest = len; k = i; }
                }
                Vertex a = t.vertices[k], b = t.vertices[(k + 1) % 3], c = t.vertices[(k + 2) % 3];
                var m = Add((a.x + b.x) / 2, (a.y + b.y) / 2, (a.z + b.z) / 2);
                pending.Push(Make(a, m, c));
                pending.Push(Make(m, b, c));
            }
        }

        static Triangle Make(Vertex a, Vertex b, Vertex c)
        {
            var t = new Triangle();
            t.vertices[0] = a; t.vertices[1] = b; t.vertices[2] = c;
            return t;
        }
    }
}
