/*
 * Holds three serialized name-keyed tables (plane asset references, plane objects and plane data)
 * and answers lookups by plane name. Init copies each table into a dictionary. Init must run
 * before the random pickers and GetPlaneAddress, GetPlaneObject and GetPlaneData, because those
 * read only the dictionaries. The name lists and the per-field data getters scan the serialized
 * planesData array instead, so they work without Init. A name containing "Roaming" marks a roaming
 * plane, and any other name marks a task plane.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using JalroRen.Vehicles;

namespace JalroRen.Scenarios
{
	[CreateAssetMenu(fileName = "Planes List", menuName = "Game/PlanesList")]
	public class PlanesList : ScriptableObject
	{
		/// <summary>
		/// The keys of this table alone decide which names the two random pickers can return.
		/// </summary>
		[SerializeField] private Pair<string, AssetReference>[] planes;
		[SerializeField] private Pair<string, Plane>[] planeObjects;
		[SerializeField] private Pair<string, PlaneData>[] planesData;
		private Dictionary<string, AssetReference> planesDictionary;
		private Dictionary<string, Plane> planeObjectsDictionary;
		private Dictionary<string, PlaneData> planesDataDictionary;

		/// <summary>
		/// Dictionary.Add throws on a repeated key, so each array needs unique names; calling Init
		/// again rebuilds all three dictionaries from scratch.
		/// </summary>
		public void Init()
		{
			planesDictionary = new Dictionary<string, AssetReference>();
			planeObjectsDictionary = new Dictionary<string, Plane>();
			planesDataDictionary = new Dictionary<string, PlaneData>();
			
			foreach (Pair<string, AssetReference> pair in planes)
			{
				planesDictionary.Add(pair.key, pair.value);
			}
			
			foreach (Pair<string, Plane> pair in planeObjects)
			{
				planeObjectsDictionary.Add(pair.key, pair.value);
			}
			
			foreach (Pair<string, PlaneData> pair in planesData)
			{
				planesDataDictionary.Add(pair.key, pair.value);
			}
		}

		public string GetRandomRoamingPlane()
		{
			List<string> roamingPlanes = new List<string>();

			foreach (KeyValuePair<string,AssetReference> pair in planesDictionary)
			{
				if (pair.Key.Contains("Roaming"))
				{
					roamingPlanes.Add(pair.Key);
				}
			}
			
			// The integer Random.Range excludes its upper bound, so the index is 0..Count-1; with
			// no matching names Count is 0, Range returns 0 and the list indexer throws.
			return roamingPlanes[Random.Range(0, roamingPlanes.Count)];
		}
		
		public string GetRandomTaskPlane()
		{
			List<string> taskPlanes = new List<string>();

			foreach (KeyValuePair<string,AssetReference> pair in planesDictionary)
			{
				if (!pair.Key.Contains("Roaming"))
				{
					taskPlanes.Add(pair.Key);
				}
			}
			
			return taskPlanes[Random.Range(0, taskPlanes.Count)];
		}

		public List<string> GetPlanesList()
		{
			List<string> planesList = new List<string>();

			foreach (var pair in planesData)
			{
				planesList.Add(pair.key);
			}

			return planesList;
		}
		
		public List<string> GetTaskPlanesList()
		{
			List<string> taskPlanesList = new List<string>();

			foreach (var pair in planesData)
			{
				if (!pair.key.Contains("Roaming"))
				{
					taskPlanesList.Add(pair.key);
				}
			}

			return taskPlanesList;
		}

		public Enums.Plane GetPlaneType(string key)
		{
			return PlaneData(key).planeType;
		}
		
		public float GetPlaneCentralTankerSize(string key)
		{
			return PlaneData(key).centralTankerSize;
		}
		
		public float GetPlaneSideTankerSize(string key)
		{
			return PlaneData(key).sideTankerSize;
		}
		
		public int GetPlaneLuggageMaxCount(string key)
		{
			return PlaneData(key).luggageMaxCount;
		}

		/// <summary>
		/// Linear scan of planesData that returns the first match, or null for an unknown name; the
		/// four getters above use the result unchecked, so an unknown name makes them throw
		/// NullReferenceException.
		/// </summary>
		private PlaneData PlaneData(string key)
		{
			foreach (var pair in planesData)
			{
				if (pair.key == key)
				{
					return pair.value;
				}
			}

			return null;
		}

		/// <summary>
		/// An indexer lookup, so an unknown name throws KeyNotFoundException instead of giving null
		/// as PlaneData does.
		/// </summary>
		public AssetReference GetPlaneAddress(string planeName)
		{
			return planesDictionary[planeName];
		}

		public Plane GetPlaneObject(string planeName)
		{
			return planeObjectsDictionary[planeName];
		}

		public PlaneData GetPlaneData(string planeName)
		{
			return planesDataDictionary[planeName];
		}
	}
}
