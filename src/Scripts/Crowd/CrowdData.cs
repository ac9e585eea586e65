/*
 * Asset of crowd settings read by Crowd: the character pool, spawn density per area, the chance
 * that an area actor walks, walk speed, the range for random animation play speed, and a name and
 * seat height offset for each animation type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.Graphics.Simulation
{

[CreateAssetMenu(fileName ="CrowdData", menuName ="Game/Settings/Crowd Data", order = 0)]
public class CrowdData : ScriptableObject
{
	[System.Serializable]
	public struct Animation
	{
		public Crowd.AnimationType type;
		public string name;
		public float heightOffset;
	}

	[SerializeField] List<Crowd.Character> characters;
	[SerializeField, Range(0f, 1f)] float density = 0.5f;
	public List<Crowd.Character> Characters => characters;
	public float Density => density;

	[SerializeField, Range(0f, 1f), Tooltip("Percent of all characters who are able to translate.")] float movable = 0.1f;
	public float Movable => movable;

	[SerializeField, Range(0f, 2f)] float moveSpeed = 0.2f;
	public float MoveSpeed => moveSpeed;

	[SerializeField, MinMaxRange(0f, 2f)] Vector2 randomAnimationSpeed = new Vector2(0.8f, 1.2f);
	public Vector2 RandomAnimationSpeed => randomAnimationSpeed;	

	[SerializeField] Animation[] animations;
	public Animation[] Animations => animations;
}

}
