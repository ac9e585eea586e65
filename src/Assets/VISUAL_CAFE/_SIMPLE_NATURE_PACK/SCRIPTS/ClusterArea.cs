/*
 * Produces spawn points and facing directions on a flat circle around the object. With a nonzero
 * density it places that many points evenly by angle on the circle, each facing the centre. With
 * density zero it returns one random point inside the radius, facing outward. Example: density 4
 * and radius 2 give points 2 units along +X, +Z, −X and −Z.
 */
using System;
using UnityEngine;

namespace JalroRen.Graphics.Simulation
{
	public class ClusterArea : MonoBehaviour
	{
		[SerializeField] private uint density = 1;
		public uint Density
        {
			get 
			{ 
				return density; 
			}
        }
		[SerializeField][Range(.1f, 5)] private float radius = 1;
		public float Radius
		{
			get
			{
				return radius;
			}
		}

		public void GetPlaces(out Vector3[] positions, out Vector3[] directions)
		{
			if (density == 0)
			{
				Vector2 circlePos = UnityEngine.Random.insideUnitCircle * Radius;
				positions = new Vector3[] { transform.position + new Vector3(circlePos.x, 0, circlePos.y) };
				directions = new Vector3[] { positions[0] - transform.position };
				return;
			}
			positions = new Vector3[density];
			directions = new Vector3[density];
			for (int i = 0; i < density; i++)
			{
				float angle = (2 * Mathf.PI / density) * i;
				float sin = Mathf.Sin(angle);
				float cos = Mathf.Cos(angle);

				Vector3 dir = new Vector3(cos, 0, sin);
				Vector3 xPos = transform.position + dir * radius;
				positions[i] = xPos;
				directions[i] = -dir;
			}
		}
	}
}
