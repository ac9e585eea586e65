/*
 * True when the hitch has a trailer in range and, if a tag is assigned, the nearest trailer's
 * ComponentTag has exactly the same concrete type.
 */
using JalroRen.ComponentTags;
using NWH.VehiclePhysics2.Modules.Trailer;
using System;
using UnityEngine;

namespace JalroRen.Conditions
{
	public class Condition_IsTrailerInRange : Condition
	{
		[SerializeField]
		TrailerHitchModuleWrapper trailerHitch;

		[SerializeField]
		ComponentTag requiredComponentTag;

		System.Type requiredComponentTagType;

		private void Awake()
		{
			// Cached once; with no tag assigned it stays null and the type test is skipped.
			if (requiredComponentTag != null)
			{
				requiredComponentTagType = requiredComponentTag.GetType();
			}
		}

		public override bool Check()
		{
			return trailerHitch.IsTrailerInRange &&
					(requiredComponentTag == null || trailerHitch.NearestTrailer.GetComponent<ComponentTag>().GetType() == requiredComponentTagType);
		}
	}
}
