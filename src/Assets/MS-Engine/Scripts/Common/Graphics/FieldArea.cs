/*
 * Builds a field mesh from the local positions of this object's child transforms, read in child
 * order as polygon corners, and rebuilds it periodically. OnEnable captures the child positions
 * and swaps in a blank mesh. Update re-initialises whenever the child count changes. Otherwise it
 * rebuilds about every refreshRate frames, destroys the replaced mesh unless it is the one held
 * since enable, and scales particle emission to the field's bounding area. With updatePositions
 * off, it rebuilds once and then stops. Triangulation uses Triangle.NET on the XZ plane, in local
 * space, with no colours or index-format switch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.VFX;

namespace JalroRen.Graphics
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class ParametricArea : MonoBehaviour
    {
        [SerializeField] private ParticleSystem particleSystem;
        [SerializeField] private VisualEffect visualEffect;

        private List<Vector3> areaPoints = new List<Vector3>();
        /// <summary>
        /// The comparison is frames &gt; refreshRate and the counter is reset to zero before its
        /// increment, so with 60 the mesh is rebuilt on every 61st Update.
        /// </summary>
        public int refreshRate = 60;
        [Tooltip("What's the treshold for increasing particle systems spawn rate. Count in m2 of the field. Set this to 0 to leave spawn rate as is.")]
        public int fieldSizeMultiplier = 150;
        [Tooltip("Should update continuously?")]
        public bool updatePositions = true;

        bool update = true;
        Mesh mesh;
        MeshFilter meshFilter;
        MeshRenderer meshRenderer;
        const float maximumTriangleSize = 30f;
        const float yOffset = 0;
        int frames;

        /// <summary>
        /// Re-collects the child points by calling OnEnable directly, then invokes OnValidate on
        /// components of this object and its ancestors.
        /// </summary>
        public void Initialize()
        {
            OnEnable();
            SendMessageUpwards("OnValidate");
        }

        /// <summary>
        /// Unity calls this when the component is added or reset; it turns off shadow casting and
        /// light probes on the renderer.
        /// </summary>
        private void Reset()
        {
            MeshRenderer rend = GetComponent<MeshRenderer>();
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            rend.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        }

        /// <summary>
        /// The mesh present at enable time is stored in mesh, so Update and OnDisable never destroy
        /// it. The filter then gets an empty mesh until the first rebuild. areaPoints is rebuilt
        /// from scratch so its count matches the children.
        /// </summary>
        private void OnEnable()
        {
            meshFilter = GetComponent<MeshFilter>();
            areaPoints = new List<Vector3>();
            frames = 0;
            update = true;
            mesh = meshFilter.mesh;
            meshFilter.mesh = new Mesh();
            for (int i = 0; i < transform.childCount; i++)
            {
                areaPoints.Add(transform.GetChild(i).transform.localPosition);
            }
        }

        /// <summary>
        /// Overwrites points by index, so it relies on areaPoints already holding one entry per
        /// child; Update checks this before any rebuild.
        /// </summary>
        void UpdatePoints()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                areaPoints[i] = transform.GetChild(i).transform.localPosition;
            }
        }

        /// <summary>
        /// Detaches the generated mesh and destroys it, except when it is the mesh captured in
        /// OnEnable.
        /// </summary>
        private void OnDisable()
        {
            Mesh oldMesh = meshFilter.sharedMesh;
            meshFilter.sharedMesh = null;
            if (oldMesh != null && oldMesh != mesh)
            {
                Destroy(oldMesh);
            }
        }
        void Update()
        {
            // A changed child count means areaPoints no longer matches, so the component
            // re-initialises and skips this frame's rebuild.
            if (transform.childCount != areaPoints.Count)
            {
                Initialize();
                return;
            }
            if (frames > refreshRate && update)
            {
                Mesh oldMesh = meshFilter.sharedMesh;
                meshFilter.mesh = ConstructMesh();
                if (oldMesh != null && oldMesh != mesh)
                {
                    Destroy(oldMesh);
                }
                frames = 0;

                if (fieldSizeMultiplier > 0)
                {
                    var emission = particleSystem.emission;
                    // particleSystem must be assigned whenever fieldSizeMultiplier is above zero.
                    emission.rateOverTime = new ParticleSystem.MinMaxCurve(50 * (meshFilter.sharedMesh.bounds.size.x * meshFilter.sharedMesh.bounds.size.z / (fieldSizeMultiplier * 10)));
                }
                if (!updatePositions)
                {
                    update = false;
                }
            }
            frames++;
        }
        /// <summary>
        /// Makes one pass from index 2 up to the second-to-last point and swaps a point with its
        /// predecessor when their gap is shorter than the previous gap. The last point is never
        /// compared.
        /// </summary>
        void SortPoints()
        {
            var dist = Vector3.Distance(areaPoints[0], areaPoints[1]);
            for (int i = 2; i < areaPoints.Count - 1; i++)
            {
                var newDist = Vector3.Distance(areaPoints[(i - 1)], areaPoints[i]);
                if (newDist < dist)
                {
                    Vector3 temp = areaPoints[i];
                    areaPoints[i] = areaPoints[(i - 1)];
                    areaPoints[(i - 1)] = temp;
                }
                dist = newDist;
            }
        }
        public Mesh ConstructMesh()
        {
            // Mesh triangulation made with TriangleDotNet
            Mesh mesh = new Mesh();
            // Child positions are refreshed first so the mesh matches the current handles.
            UpdatePoints();

            List<Vector3> points = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<int> triangles = new List<int>();

            points.AddRange(areaPoints.ToArray());

            TriangleNet.Geometry.Polygon polygon = new TriangleNet.Geometry.Polygon();
            List<TriangleNet.Geometry.Vertex> vertices = new List<TriangleNet.Geometry.Vertex>();
            TriangleNet.Meshing.ConstraintOptions constraintOptions;
            TriangleNet.Meshing.QualityOptions qualityOptions;
            TriangleNet.Mesh newmesh;

            for (int i = 0; i < points.Count; i++)
            {
                TriangleNet.Geometry.Vertex vertex = new TriangleNet.Geometry.Vertex(points[i].x, points[i].z);
                vertex.z = points[i].y;
                vertices.Add(vertex);
            }

            polygon.Add(new TriangleNet.Geometry.Contour(vertices), false);
            constraintOptions = new TriangleNet.Meshing.ConstraintOptions()
            {
                ConformingDelaunay = true
            };

            qualityOptions = new TriangleNet.Meshing.QualityOptions()
            {
                MinimumAngle = 90,
                MaximumArea = maximumTriangleSize
            };

            // The height rides in vertex z and comes back as Unity y, and triangles are read in
            // reversed order 2, 1, 0 so that they face upward.
            newmesh = (TriangleNet.Mesh)polygon.Triangulate(constraintOptions, qualityOptions);
            polygon.Triangulate(constraintOptions, qualityOptions);


            triangles.Clear();
            foreach (TriangleNet.Topology.Triangle tri in newmesh.triangles)
            {
                var tempVertex = newmesh.vertices[tri.vertices[2].id];
                Vector3 vert1 = new Vector3((float)tempVertex.x, (float)tempVertex.z, (float)tempVertex.y);
                tempVertex = newmesh.vertices[tri.vertices[1].id];
                Vector3 vert2 = new Vector3((float)tempVertex.x, (float)tempVertex.z, (float)tempVertex.y);
                tempVertex = newmesh.vertices[tri.vertices[0].id];
                Vector3 vert3 = new Vector3((float)tempVertex.x, (float)tempVertex.z, (float)tempVertex.y);

                triangles.Add(normals.Count);
                triangles.Add(normals.Count + 1);
                triangles.Add(normals.Count + 2);
                normals.Add(vert1);
                normals.Add(vert2);
                normals.Add(vert3);
            }

            var finalVertices = normals.ToArray();
            int verticesLength = finalVertices.Length;

            // Complete mesh creation

            mesh.vertices = finalVertices;
            mesh.subMeshCount = 1;
            mesh.SetTriangles(triangles, 0);
            Vector2[] uvs = new Vector2[verticesLength];
            for (int i = 0; i < uvs.Length; i++)
            {
                // Planar UVs from local x and z: a point at (50, 0, 20) gets (0.5, 0.2).
                uvs[i] = new Vector2(finalVertices[i].x, finalVertices[i].z) * 0.01f;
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

            return mesh;
        }
    }
}
