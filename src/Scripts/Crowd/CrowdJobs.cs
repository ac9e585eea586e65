/*
 * Burst job over the walker transforms: each one turns to face its target and steps toward it by
 * move speed times frame time.
 */
using UnityEngine;
using Unity.Burst;
using Unity.Collections;
using UnityEngine.Jobs;

namespace JalroRen.Graphics.Simulation
{

[BurstCompile]
public struct MoveCrowd : IJobParallelForTransform
{	
	public NativeArray<Vector3> targets;
	[ReadOnly] public float deltaTime;
	[ReadOnly] public float moveSpeed;

	public void Execute(int idx, TransformAccess transform)
	{
		var direction = (targets[idx] - transform.position).normalized;
		transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
		transform.position += direction * deltaTime * moveSpeed;
	}
}

}
