/*
 * Builds a flat triangulated mesh for each polygonal area in a list and can drop the area's corner
 * points onto the ground below them with raycasts. When enabled with world-space points, the
 * component first snaps every point's height to the collider found under it and then rebuilds each
 * area's mesh from the updated points. ConstructMesh triangulates the outline in the XZ plane with
 * Triangle.NET, keeping each point's height as an extra vertex value. It then turns the result
 * into a Unity mesh with unshared vertices, green and red vertex colours, planar UVs and upward
 * normals. MeshArea holds one outline and the mesh built from it.
 */
using JalroRen.Graphics.Common;
using System.Collections.Generic;
using System.Linq;
using Unity.Burst;
using UnityEngine;

namespace JalroRen.Graphics
{
    public class PolygonalAreaField : MonoBehaviour
    {
        public List<MeshArea> areas = new List<MeshArea>();
        public Dictionary<int, Coroutine> activeSpawners = new Dictionary<int, Coroutine>();
        public bool showGizmos = true;
        public int currentSpawnAreaEdit;
        /// <summary>
        /// Passed to Triangle.NET as the maximum triangle area, in squared world units: with 30,
        /// any triangle larger than 30 square units is split further, so smaller values give denser
        /// meshes.
        /// </summary>
        public float maximumTriangleSize = 30f;
        [Tooltip("Wheter to snap points to the underlying collision when updating areas")]
        [SerializeField] bool snapToCollision = true;
        [Tooltip("Draw wireframe for spawn areas")]
        public bool drawTriangulatedAreas;
        internal int[] meshTriangles;
        private float yOffset;
        const int MAX_VERTEX_PER_MESH = 65000;
        [Tooltip("Snap points to any collider / Snap points to terrain")]
        public bool useCustomColliders = false;
        /// <summary>
        /// When set, areaPoints are local to this transform and are converted to world space only
        /// while meshing, so the built mesh is in world coordinates either way.
        /// </summary>
        public bool UseRelativePositions {  get { return useRelativePositions; } set {  useRelativePositions = value; } }
        [SerializeField] bool useRelativePositions;

        public bool SnapToCollision { get { return snapToCollision; } set { snapToCollision = value; } }

        struct PointsTo
        {
            public float distance;
            public Vector3 position;
        }

        private void OnEnable()
        {
            // Points stored relative to the transform are neither snapped nor rebuilt here. In
            // world mode, snapping runs first so that the meshes are built from the new heights.
            if (!useRelativePositions)
            {
                UpdatePoints();
                UpdateMeshes();
            }
        }

        /// <summary>
        /// Replaces the mesh of every area, in list order, with a new mesh built from that area's
        /// current points.
        /// </summary>
        public void UpdateMeshes()
        {
            for (int i = 0; i < areas.Count; i++)
            {
                areas[i].areaMesh = ConstructMesh(areas[i].areaPoints);
            }
        }

        public void UpdatePoints()
        {
            // With snapping off, no point is moved.
            if (!snapToCollision)
            {
                return;
            }
            foreach (var area in areas)
            {
                for (int i = 0; i < area.areaPoints.Count; i++)
                {
                    RaycastHit hit = Hit(area.areaPoints[i]);
                    // Only the height changes; X and Z stay as they were, and a point with nothing
                    // below it in the ray's range keeps its old height.
                    if (hit.collider != null) area.areaPoints[i] = new Vector3(area.areaPoints[i].x, hit.point.y, area.areaPoints[i].z);
                }
            }
        }

        /// <summary>
        /// Input points are taken as one closed outline in their list order. The result has three
        /// vertices of its own per triangle rather than shared ones, so its vertex count is three
        /// times its triangle count.
        /// </summary>
        public Mesh ConstructMesh(List<Vector3> areaPoints) // biome to world
        {

            // Mesh triangulation made with TriangleDotNet
            Mesh mesh;
            float uvScale = 1f;

            List<Vector3> points = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<int> triangles = new List<int>();

            points.AddRange(areaPoints.ToArray());


            TriangleNet.Geometry.Polygon pl = new TriangleNet.Geometry.Polygon();
            List<TriangleNet.Geometry.Vertex> vertices = new List<TriangleNet.Geometry.Vertex>();
            TriangleNet.Meshing.ConstraintOptions constraintOptions;
            TriangleNet.Meshing.QualityOptions qualityOptions;
            TriangleNet.Mesh _mesh;

            for (int i = 0; i < points.Count; i++)
            {
                Vector3 point;
                if (!useRelativePositions)
                    point = points[i];
                else
                    point = transform.TransformPoint(points[i]);

                // Triangle.NET works in 2D, so the ground plane (x, z) becomes its (x, y), and the
                // height is carried in the vertex's z value so that it can be read back after
                // triangulation.
                TriangleNet.Geometry.Vertex vertex = new TriangleNet.Geometry.Vertex(point.x, point.z);
                vertex.z = point.y;
                vertices.Add(vertex);
            }
            // The outline is added as a boundary, not as a hole.
            pl.Add(new TriangleNet.Geometry.Contour(vertices), false);
            constraintOptions = new TriangleNet.Meshing.ConstraintOptions()
            {
                ConformingDelaunay = true
            };

            // Refinement adds points until no angle is below 20 degrees and no triangle exceeds
            // maximumTriangleSize.
            qualityOptions = new TriangleNet.Meshing.QualityOptions()
            {
                MinimumAngle = 20,
                MaximumArea = maximumTriangleSize
            };

            _mesh = (TriangleNet.Mesh)pl.Triangulate(constraintOptions, qualityOptions);
            pl.Triangulate(constraintOptions, qualityOptions);


            triangles.Clear();
            foreach (TriangleNet.Topology.Triangle tri in _mesh.triangles)
            {
                // Corners are read in reverse order (2, 1, 0) to set the winding Unity uses for
                // faces. Swapping z and y back restores (x, height, z).
                var tempVertex = _mesh.vertices[tri.vertices[2].id];
                Vector3 vert1 = new Vector3((float)tempVertex.x, (float)tempVertex.z, (float)tempVertex.y);
                tempVertex = _mesh.vertices[tri.vertices[1].id];
                Vector3 vert2 = new Vector3((float)tempVertex.x, (float)tempVertex.z, (float)tempVertex.y);
                tempVertex = _mesh.vertices[tri.vertices[0].id];
                Vector3 vert3 = new Vector3((float)tempVertex.x, (float)tempVertex.z, (float)tempVertex.y);

                // Each triangle's indices point at the next three list slots before its vertices
                // are appended, so indices and positions stay in step.
                triangles.Add(normals.Count);
                triangles.Add(normals.Count + 1);
                triangles.Add(normals.Count + 2);
                normals.Add(vert1);
                normals.Add(vert2);
                normals.Add(vert3);
            }

            var vertForArea = normals.ToArray();
            for (int i = 0; i < vertForArea.Length; i++)
            {
                vertForArea[i].y += yOffset;
            }

            int verticesLength = vertForArea.Length;

            // Complete mesh creation
            mesh = new Mesh();
            // Meshes above this count switch to 32-bit indices, because the default 16-bit format
            // cannot address more than 65535 vertices.
            if (verticesLength > MAX_VERTEX_PER_MESH)
            {
                mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }
            mesh.vertices = vertForArea;
            mesh.subMeshCount = 1;
            mesh.SetTriangles(triangles, 0);

            // Vertex coloring with this method
            // https://answers.unity.com/questions/556131/colouring-specific-triangles-or-faces-of-a-mesh.html
            Color[] colors = new Color[vertForArea.Length];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = Color.green;
            }

            // Vertices start green, and the two end vertices of each edge returned by FindBoundary
            // are set to red. Because vertices are unshared, only the copies used by those edges'
            // triangles change colour.
            var edges = EdgeHelpers.GetEdges(mesh.triangles).FindBoundary(vertForArea);

            for (int i = 0; i < edges.Count; i++)
            {
                colors[edges[i].v1] = Color.red;
                colors[edges[i].v2] = Color.red;
            }

            mesh.colors = colors;

            Vector2[] uvs = new Vector2[verticesLength];
            for (int i = 0; i < uvs.Length; i++)
            {
                // UVs are a planar projection of world X and Z scaled by 0.01: a vertex at x =
                // 250, z = -100 gets UV (2.5, -1).
                uvs[i] = new Vector2(vertForArea[i].x, vertForArea[i].z) * 0.01f * uvScale;
            }
            Vector3[] _normals = new Vector3[verticesLength];
            for (int i = 0; i < _normals.Length; i++)
            {
                _normals[i] = Vector3.up;
            }
            mesh.uv = uvs;
            mesh.normals = _normals;
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();

            mesh.RecalculateTangents();
            mesh.RecalculateBounds();

            return mesh;
        }

        /// <summary>
        /// Picks a random mesh vertex, moves it toward the bounds centre by a random part of that
        /// distance, and casts a ray 100 units down from height 10. The hit is returned if the ray
        /// strikes something. Otherwise the loop breaks and the default hit, whose collider is
        /// null, is returned.
        /// </summary>
        RaycastHit RandomPoint(Mesh mesh)
        {
            Vector3[] verts = mesh.vertices;
            Bounds bounds = mesh.bounds;
            RaycastHit hit;

            while (true)
            {
                int randomIndex = Random.Range(0, verts.Length);
                float randomDist = Vector3.Distance(verts[randomIndex], bounds.center);
                float ran = Random.Range(0, randomDist);
                Vector3 randomStart = Vector3.MoveTowards(verts[randomIndex], bounds.center, ran);
                randomStart.y = 10;
                if (Physics.Raycast(randomStart, Vector3.down, out hit, 100))
                {
                    if (hit.collider != null)
                    {
                        return hit;
                    }
                    continue;
                }
                break;
            }
            return hit;
        }

        RaycastHit Hit(Vector3 pointPosition)
        {
            // The ray starts 2 units above the point and is 5 units long, so it only finds
            // surfaces from 2 units above to 3 units below the point.
            if (Physics.Raycast(new Vector3(pointPosition.x, (pointPosition.y + 2), pointPosition.z), Vector3.down, out RaycastHit hit, 5))
            {
                // In terrain mode, a hit counts only if the collider belongs to a Terrain. In
                // custom mode, any collider counts.
                if (!useCustomColliders && hit.collider.GetComponent<Terrain>() != null)
                {
                    return hit;
                }
                else if (useCustomColliders)
                {
                    if (hit.collider != null)
                    {
                        return hit;
                    }
                }
            }
            // A missed ray leaves hit at its default value with a null collider, which
            // UpdatePoints treats as "no snap".
            return hit;
        }
    }

    [System.Serializable]
    public class MeshArea
    {
        [HideInInspector] public string name;
        [HideInInspector] public int areaID;
        [HideInInspector] public List<Vector3> areaPoints;
        [HideInInspector] public Mesh areaMesh;

        /// <summary>
        /// Starts the area as a 2 by 2 square centred on the given point, at its height, with
        /// corners listed in order around the square.
        /// </summary>
        public MeshArea(Vector3 areaSpawnCenter, int ID)
        {
            name = "Area: " + ID.ToString();
            areaID = ID;
            Vector3 point = areaSpawnCenter;
            areaPoints = new List<Vector3>
        {
            new Vector3(point.x + 1, point.y, point.z + 1),
            new Vector3(point.x + 1, point.y, point.z - 1),
            new Vector3(point.x - 1, point.y, point.z - 1),
            new Vector3(point.x - 1, point.y, point.z + 1)
        };
        }

        /// <summary>
        /// Reads the bounds of the last built mesh, so areaMesh must have been built first.
        /// </summary>
        public Bounds AreaMeshBounds { get { return areaMesh.bounds; } }
    }
}
