/*
 * Groups static mesh instances by mesh and material and draws each group with GPU instancing.
 * AddInstance turns a transform into a matrix once, so later moves of that transform do not show.
 * UpdateBatches issues one DrawMeshInstanced call per group, and Cleanup drops every group. Each
 * mesh and material pair owns a list of groups, and only the last group in that list takes new
 * matrices.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.Graphics.Optimization
{

public static class GraphicsBatcher
{
	
	/// <summary>
	/// Cap on matrices per group, kept under the per-call instance limit of DrawMeshInstanced; the
	/// 1023rd instance of one pair opens a second group.
	/// </summary>
	const int _MAX_BATCH_NUM = 1022;
	static Dictionary<BatchConstants, List<BatchGroup>> groups = new Dictionary<BatchConstants, List<BatchGroup>>();

	public static void UpdateBatches()
	{
		if(groups.Count < 1)
			return;
		
		foreach(var list in groups.Values)
			foreach(var group in list)
				UnityEngine.Graphics.DrawMeshInstanced(group.constants.mesh, 0, group.constants.material, group.matrices);
	}

	/// <summary>
	/// Recursion drives the cases: an unknown pair first gets an empty list, the retry finds it
	/// empty and adds a group, and the third pass stores the matrix.
	/// </summary>
	public static void AddInstance(Transform transform, Material material, Mesh mesh)
	{
		var values = new BatchConstants(mesh, material);

		if(groups.TryGetValue(values, out var groupsID))
		{
			int lastID = groupsID.Count - 1;

			//if list was created but empty 
			if(lastID < 0)
			{
				ConstructNewGroup(groupsID, values);
				AddInstance(transform, material, mesh);//return when new group is created
				return;
			}

			if(groupsID[lastID].matrices.Count >= _MAX_BATCH_NUM)
			{
				ConstructNewGroup(groupsID, values);
				AddInstance(transform, material, mesh);
				return;
			}

			groupsID[lastID].AddTRS(transform);
		}
		else
		{
			groups.Add(values, new List<BatchGroup>());
			AddInstance(transform, material, mesh);
		}
			
	}

	static void ConstructNewGroup(List<BatchGroup> groupsID, BatchConstants values)
	{
		groupsID.Add(new BatchGroup(values));
	}

	public static void Cleanup()
	{
		groups.Clear();
	}
}

public class BatchGroup
{
	public readonly BatchConstants constants;
	public readonly MaterialPropertyBlock propertyBlock;
	public readonly List<Matrix4x4> matrices = new List<Matrix4x4>();

	public BatchGroup(BatchConstants constants)
	{
		this.constants = constants;
		propertyBlock = new MaterialPropertyBlock();
	}

	public void AddTRS(Transform transform)
	{
		matrices.Add(Matrix4x4.TRS(transform.position, transform.rotation, transform.localScale));
	}
}

public struct BatchConstants
{
	public readonly Mesh mesh;
	public readonly Material material;

	public BatchConstants(Mesh mesh, Material material)
	{
		this.mesh = mesh;
		this.material = material;
	}
}

}
