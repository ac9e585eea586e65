/*
 * Defines a row of seats on a line between two local points, placed in world space by this
 * transform, and tracks which seat indices are taken. Crowd fills every seat at setup and later
 * asks for the first free one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.Graphics.Simulation
{

public class SittingArea : MonoBehaviour
{
	[UnityEngine.HideInInspector] public Vector3 fromRaw;
	[UnityEngine.HideInInspector] public Vector3 toRaw;
	public Vector3 fromRelative => transform.TransformPoint(fromRaw);
	public Vector3 toRelative => transform.TransformPoint(toRaw);
	/// <summary>
	/// The line direction turned 90 degrees about Y, so seated actors face off the side of the row.
	/// </summary>
	public Vector3 Direction => (Quaternion.Euler(0f, 90f, 0f) * (fromRelative - toRelative)).normalized;

	public float Size => Vector3.Distance(fromRelative, toRelative);


	[SerializeField] uint density = 2;
	public uint Density => density;

	List<int> takenSeats = new List<int>();

	/// <summary>
	/// Returns seats (only X axis). Zero Density for only one seat (at the _from_ position). 
	/// </summary>
	/// <returns>Array of seats.</returns>
	public Vector3[] GetSeats()
	{
		if(density == 0)
			return new Vector3[1] { fromRelative };
		
		// Seats run from the to point to the from point: density 1 gives the midpoint, and density
		// 3 gives lerp values 0, 0.5 and 1.
		Vector3[] res = new Vector3[density];
		for(int i = 0; i < density; i++)
		{
			float lerpValue = .5f;
			if(density > 1)
				lerpValue = i == 0 ? i : i / (density - 1f);
	
			res[i] = Vector3.Lerp(toRelative, fromRelative, lerpValue);
		}

		return res;
	}

	public bool GetFirstFreeSeat(out Vector3 seat, out int index)
	{
		// With density 0 the only seat is index 0; once it is taken, the loop below has no
		// iterations and false is returned.
		if(density == 0 && !takenSeats.Contains(0))
		{
			seat = fromRelative;
			index = 0;
			return true;
		}

		Vector3[] res = new Vector3[density];
		for(int i = 0; i < density; i++)
		{
			if(takenSeats.Contains(i))
				continue;
			
			float lerpValue = .5f;
			if(density > 1)
				lerpValue = i == 0 ? i : i / (density - 1f);
	
			res[i] = Vector3.Lerp(toRelative, fromRelative, lerpValue);
			seat = res[i];
			index = i;
			return true;
		}

		seat = fromRelative;
		index = 0;
		return false;
	}

	public void SetTaken(int idx)
	{
		takenSeats.Add(idx);
	}

	public void ResetTaken()
	{
		takenSeats.Clear();
	}

	/// <summary>
	/// An editor reset spreads the endpoints one unit to either side on local X.
	/// </summary>
	void Reset()
	{
		fromRaw.x--;
		toRaw.x++;
	}
}

}
