/*
 * Hands this object's mesh, material and transform to GraphicsBatcher at start, then hides the
 * renderer so that only the batcher draws it.
 */
using UnityEngine;

namespace JalroRen.Graphics.Optimization
{
[AddComponentMenu("Optimization/Static GPU Instance")]
public class StaticGPUInstance : MonoBehaviour
{
	[SerializeField] MeshFilter mesh;
	[SerializeField] MeshRenderer rend;

	void Start()
	{
		GraphicsBatcher.AddInstance(transform, rend.sharedMaterial, mesh.sharedMesh);
		rend.enabled = false;
	}

	void Reset()
	{
		mesh = GetComponent<MeshFilter>();
		rend = GetComponent<MeshRenderer>();
	}
}

}
