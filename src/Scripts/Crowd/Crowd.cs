/*
 * Spawns an instanced crowd over the mesh areas of a PolygonalAreaField, on the seats of sitting
 * areas and at the places of cluster areas, and walks a random share of it around. Start
 * subscribes Initialize to the instancing manager's initialize event, and Initialize builds the
 * actors and registers them with that manager. Walkers are held three times in the same order: as
 * MovablePerson entries, in the transform access array and in the native target array, so one
 * index means the same person in each. Update picks targets on the main thread, then runs the
 * MoveCrowd job and waits for it before returning.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Jobs;
using Unity.Burst;
using Unity.Jobs;
using Unity.Collections;

using AnimationInstancing;

namespace JalroRen.Graphics.Simulation
{

[RequireComponent(typeof(PolygonalAreaField))]
public class Crowd : MonoBehaviour
{
	public enum AnimationType
	{
		Idle, WalkM, WalkF, WalkSlow, Sit, Talk
	}

	public enum Gender
	{
		Male, Female
	}

	[System.Serializable]
	public struct Character
	{
		public AnimationInstancing.AnimationInstancing character;
		public Gender gender;
	}

	[SerializeField] CrowdData crowdData;
	[SerializeField] SittingArea[] sittingAreas;
	[SerializeField] ClusterArea[] clusterAreas;
	[SerializeField, Range(1, 4)] int skinningQuality = 1;
	[SerializeField] bool initializeOnAwake = true;

	public CrowdData Data => crowdData;

	const int _MAXCOUNT = 10;

	List<MovablePerson> movablePersons;
	/// <summary>
	/// One target per walker, indexed like movablePersons and transformArray; the persistent
	/// allocation is released in OnDestroy.
	/// </summary>
	NativeArray<Vector3> movablePersonsTargets;

	/// <summary>
	/// First GameObject built for each character index; later instances of that index point their
	/// prototype at it.
	/// </summary>
	Dictionary<int, GameObject> prototypes;
	Dictionary<AnimationType, CrowdData.Animation> animations;

	List<AnimationInstancing.AnimationInstancing> allInstances;

	JobHandle moveCrowdHandle;
	TransformAccessArray transformArray;

	PolygonalAreaField field;
	public PolygonalAreaField Field => field;

	bool initialized = false;

	void Update()
	{
		// Stays false when Initialize returned early or initializeOnAwake is off, because the
		// walker arrays do not exist in those cases.
		if(!initialized)
			return;
		
		for(int i = 0; i < movablePersons.Count; i++)
		{
			// Targets change on the main thread and are copied into the native array before the
			// job reads it.
			FindNewTarget(ref movablePersons[i].target, movablePersons[i].transform, field.areas[movablePersons[i].areaID]);
			movablePersonsTargets[i] = movablePersons[i].target;
		}

		if(moveCrowdHandle.IsCompleted)
		{
			MoveCrowd moveCrowd = new MoveCrowd()
			{
				targets = movablePersonsTargets,
				deltaTime = Time.deltaTime,
				moveSpeed = crowdData.MoveSpeed
			};

			moveCrowdHandle = moveCrowd.Schedule(transformArray);
		}
		// Completing here stops the job from still reading targets or moving transforms when the
		// next Update writes them, and leaves the handle completed for the next frame's check.
		moveCrowdHandle.Complete();
	}

	void OnDestroy()
	{
		// The native containers are allocated only when Initialize runs to its end, so their
		// disposal is tied to the same flag.
		if(initialized)
		{
			transformArray.Dispose();
			movablePersonsTargets.Dispose();
		}

		movablePersons?.Clear();

		initialized = false;

		AnimationInstancingMgr.OnInitialize -= Initialize;
	}

	private void Start() 
	{
		AnimationInstancingMgr.OnInitialize += Initialize;
	}

	public void Initialize()
	{
		Singleton<AnimationInstancingMgr>.Instance.UseInstancing = true;

		field = GetComponent<PolygonalAreaField>();
		// Nothing is built without a first area or crowd data, and initialized then stays false.
		if(field.areas[0] == null || crowdData == null)
			return;

		prototypes = new Dictionary<int, GameObject>();
		movablePersons = new List<MovablePerson>();
		allInstances = new List<AnimationInstancing.AnimationInstancing>();

		FillAnimationList();
		ResetTakenSeats();

		// With initializeOnAwake off, only the animation lookup and the seat state are prepared;
		// no actor spawns and Update stays idle.
		if(!initializeOnAwake)
			return;

		int movablePersonsCount = 0;
		for(int i = 0; i < field.areas.Count; i++)
		{
			MeshArea area = field.areas[i];
			int quantity;
			{//area calculations
				Bounds bounds = area.AreaMeshBounds;
				Vector3 size = bounds.size;
				//plane complexity
				float density = size.magnitude / _MAXCOUNT * (_MAXCOUNT * crowdData.Density);
				
				// The constant cancels out, so this is the bounds diagonal times Density,
				// truncated: a diagonal of 20 with Density 0.5 gives 10.
				quantity = (int)density;
				
			}


			// Runs quantity + 1 times, so an area spawns at least one actor even at Density 0; the
			// example above spawns 11.
			for(int j = 0; j <= quantity; j++)
			{
				bool movable = Random.value < crowdData.Movable;
				int prototypeID = Random.Range(0, crowdData.Characters.Count);

				// The distance between the first two mesh vertices sets the spawn spread, added on
				// X and Z to a random vertex. When that distance is 5 or less, walkers use the
				// slow walk.
				float areaDiagonal = Vector3.Distance(area.areaMesh.vertices[0], area.areaMesh.vertices[1]);
				Vector3 targetPosition = area.areaMesh.vertices[Random.Range(0, area.areaMesh.vertexCount)];

				Character prototype = crowdData.Characters[prototypeID];
				Vector3 position = targetPosition + new Vector3(
					Random.Range(0f, areaDiagonal), 0f, Random.Range(0f, areaDiagonal)
				);

				AnimationInstancing.AnimationInstancing actor;
				if(movable)
				{
					Gender g = prototype.gender;
					string m_sAni = (g == Gender.Male) ? GetAnimationByType(AnimationType.WalkM).name : GetAnimationByType(AnimationType.WalkF).name;

					if(areaDiagonal <= 5f)
						m_sAni = GetAnimationByType(AnimationType.WalkSlow).name;

					actor = ConstructInstance(prototype.character.gameObject, position, prototypeID);
					actor.name = prototype.character.name;
					movablePersonsCount++;

					actor.SetAnimation(m_sAni);

					// Position and target start equal, so FindNewTarget picks a real target on the
					// first Update.
					movablePersons.Add(new MovablePerson(
						actor.transform.position,
						actor.transform.position,
						actor.transform,
						i
					));
				}
				else
				{
					actor = ConstructInstance(prototype.character.gameObject, position, prototypeID);
					actor.name = prototype.character.name;
				}

				allInstances.Add(actor);
			}
		}

		// Sized from the walker count gathered above, which equals movablePersons.Count, so index
		// i matches across all three collections.
		transformArray = new TransformAccessArray(movablePersonsCount);
		movablePersonsTargets = new NativeArray<Vector3>(movablePersonsCount, Allocator.Persistent);

		for(int i = 0; i < movablePersonsCount; i++)
		{
			transformArray.Add(movablePersons[i].transform);
		}
			
		foreach(var area in sittingAreas)
		{
			var newSeats = area.GetSeats();
			for(int i = 0; i < newSeats.Length; i++)
			{
				int prototypeID = Random.Range(0, crowdData.Characters.Count);
				Character prototype = crowdData.Characters[prototypeID];
				CrowdData.Animation sitAnim = GetAnimationByType(AnimationType.Sit);
				Vector3 position = newSeats[i];
				position.y += sitAnim.heightOffset;
				AnimationInstancing.AnimationInstancing actor = ConstructInstance(prototype.character.gameObject, position, prototypeID);
				actor.transform.rotation = Quaternion.LookRotation(area.Direction, Vector3.up);
				actor.name = prototype.character.name;
				actor.SetAnimation(sitAnim.name);
				allInstances.Add(actor);
			}

			// Removes the SittingArea component once its seats are filled.
			Destroy(area);
		}

		foreach(var area in clusterAreas)
		{
			area.GetPlaces(out Vector3[] positions, out Vector3[] directions);
			for(int i = 0; i < positions.Length; i++)
			{
				int prototypeID = Random.Range(0, crowdData.Characters.Count);
				Character prototype = crowdData.Characters[prototypeID];
				AnimationInstancing.AnimationInstancing actor = ConstructInstance(prototype.character.gameObject, positions[i], prototypeID);
				actor.transform.rotation = Quaternion.LookRotation(directions[i], Vector3.up);
				actor.name = prototype.character.name;
				actor.SetAnimation(GetAnimationByType(AnimationType.Talk).name);
				allInstances.Add(actor);
			}

			Destroy(area);
		}

		Singleton<AnimationInstancingMgr>.Instance.AddBoundingSphere(allInstances);
		Singleton<AnimationInstancingMgr>.Instance.AddInstance(allInstances);

		initialized = true;
	}

	/// <summary>
	/// Seats one new actor in the first sitting area with a free seat, marks that seat taken and
	/// registers the actor on its own. Only when the loop passes the last area without a free seat
	/// does it place an actor on a random vertex of the first field area, with no animation set.
	/// With no sitting areas, nothing spawns.
	/// </summary>
	public void ConstructInstanceInRandomPlace()
	{
		bool useArea = false;
		for(int i = 0; i < sittingAreas.Length; i++)
		{
			if(sittingAreas[i].GetFirstFreeSeat(out Vector3 position, out int seatID))
			{
				sittingAreas[i].SetTaken(seatID);

				int prototypeID = Random.Range(0, crowdData.Characters.Count);
				Character prototype = crowdData.Characters[prototypeID];
				CrowdData.Animation sitAnim = GetAnimationByType(AnimationType.Sit);
				position.y += sitAnim.heightOffset;
				AnimationInstancing.AnimationInstancing instance = ConstructInstance(prototype.character.gameObject, position, prototypeID);
				instance.transform.rotation = Quaternion.LookRotation(sittingAreas[i].Direction, Vector3.up);
				instance.name = prototype.character.name;
				instance.SetAnimation(sitAnim.name);
				allInstances.Add(instance);

				Singleton<AnimationInstancingMgr>.Instance.AddBoundingSphere(instance);
				Singleton<AnimationInstancingMgr>.Instance.AddInstance(instance);
				
				break;
			}
		
			// Checked after the seat test, so it is reached for the last area only when that area
			// had no free seat.
			if(i == sittingAreas.Length - 1)
				useArea = true;
		}

		if(!useArea)
			return;
		
		MeshArea area = field.areas[0];
		int prototypeArea = Random.Range(0, crowdData.Characters.Count);
		Vector3 targetPositionArea = area.areaMesh.vertices[Random.Range(0, area.areaMesh.vertexCount)];
		Character prototypeMesh = crowdData.Characters[prototypeArea];
		Vector3 positionArea = targetPositionArea;
		AnimationInstancing.AnimationInstancing actor = ConstructInstance(prototypeMesh.character.gameObject, positionArea, prototypeArea);
		actor.name = prototypeMesh.character.name;
		allInstances.Add(actor);

		Singleton<AnimationInstancingMgr>.Instance.AddBoundingSphere(actor);
		Singleton<AnimationInstancingMgr>.Instance.AddInstance(actor);
	}

	/// <summary>
	/// Removes the most recently added actor from both the manager and the list; the list must not
	/// be empty, since index -1 throws.
	/// </summary>
	public void RemoveLastInstance()
	{
		Singleton<AnimationInstancingMgr>.Instance.RemoveInstance(allInstances[allInstances.Count - 1]);
		allInstances.RemoveAt(allInstances.Count - 1);
	}

	/// <summary>
	/// Creates an empty child at the position with a random yaw and adds an instancing component
	/// built from obj. Skinning quality and a random play speed within the data's range are set
	/// before Initialize.
	/// </summary>
	AnimationInstancing.AnimationInstancing ConstructInstance(GameObject obj, Vector3 position, int id)
	{
		GameObject newEmptyObject = new GameObject(obj.name);
		newEmptyObject.transform.SetParent(transform);
		newEmptyObject.transform.position = position;
		newEmptyObject.transform.rotation = Quaternion.Euler(0f, Random.Range(0, 360), 0f);
		AnimationInstancing.AnimationInstancing comp = newEmptyObject.AddComponent<AnimationInstancing.AnimationInstancing>();
		if(!prototypes.ContainsKey(id))
		{
			prototypes.Add(id, newEmptyObject);
			comp.prototype = newEmptyObject;
		}
		else
		{
			comp.prototype = prototypes[id];
		}
		comp.bonePerVertex =skinningQuality;
		comp.playSpeed = Random.Range(crowdData.RandomAnimationSpeed.x, crowdData.RandomAnimationSpeed.y);
		comp.Initialize(obj);
		return comp;
	}

	public void ResetTakenSeats()
	{
		foreach(var area in sittingAreas)
			area.ResetTaken();
	}

	/// <summary>
	/// The first entry of each type wins, and later duplicates in the array are ignored.
	/// </summary>
	void FillAnimationList()
	{
		animations = new Dictionary<AnimationType, CrowdData.Animation>();
		foreach(var anim in crowdData.Animations)
		{
			if(!animations.ContainsKey(anim.type))
				animations.Add(anim.type, anim);
		}
	}

	/// <summary>
	/// A type with no entry yields a default Animation, whose name is null and whose height offset
	/// is zero.
	/// </summary>
	CrowdData.Animation GetAnimationByType(AnimationType type)
	{
		return animations.GetValueOrDefault(type);
	}

	/// <summary>
	/// Retargets only once the person is within one unit of the target. The new target is a random
	/// mesh vertex shifted by up to one unit on X and Z, keeping the vertex height.
	/// </summary>
	void FindNewTarget(ref Vector3 target, Transform currentTransform, MeshArea area)
	{	
		if(Vector3.Distance(currentTransform.position, target) < 1f)
		{
			var randomPos = area.areaMesh.vertices[Random.Range(0, area.areaMesh.vertexCount)];
			Vector2 v = new(randomPos.x, randomPos.z);
			v += Random.insideUnitCircle;
			target = new Vector3(v.x, randomPos.y, v.y);
		}
	}
}

}
