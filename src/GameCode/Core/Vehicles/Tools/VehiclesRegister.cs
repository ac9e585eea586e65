/*
 * Static, scene-wide registries of cisterns, GPUs, follow-me vehicles and pushback physics, filled
 * when Initialize runs and nulled in OnDestroy. The lookup methods read these statics directly.
 * They work only between those two calls, and the pushback lookup also needs at least one
 * registered entry.
 */
using System.Collections.Generic;
using NWH.VehiclePhysics2.Modules.Trailer;
using UnityEngine;

namespace JalroRen.Vehicles
{
    public class VehiclesRegister : MonoBehaviour, IInitializableElement
    {
        [field: SerializeField]
        public static Cistern[] Cisterns { get; private set; }
        [field: SerializeField]
        public static GPU[] GPUs { get; private set; }
        [field: SerializeField]
        public static FollowMeVehicle[] FollowMeVehicles { get; private set; }
        [field: SerializeField]
        public static List<PlanePushbackPhysics> PlanePushbackPhysics { get; private set; }= new();
        /// <summary>
        /// Nulling the statics stops them pointing at objects from a destroyed scene. It also
        /// clears the trailer module registry.
        /// </summary>
        void OnDestroy()
        {
            Cisterns = null;
            GPUs = null;
            FollowMeVehicles = null;
            PlanePushbackPhysics = null;
            TrailerHitchModule.ClearTrailer();
        }

        public void Initialize()
        {
            // The true argument includes inactive objects in the search.
            Cisterns = FindObjectsOfType<Cistern>(true);
            GPUs = FindObjectsOfType<GPU>(true);
            FollowMeVehicles = FindObjectsOfType<FollowMeVehicle>(true);
            TrailerHitchModule.FindSceneTrailerModules();

            // Each Initialize replaces the pushback list with a new empty one.
            PlanePushbackPhysics = new List<PlanePushbackPhysics>();
        }

        /// <summary>
        /// Only GPUs that are available and strictly closer than 20 units qualify, and the closest
        /// wins. It returns null when none qualify, and it throws if GPUs was never filled.
        /// </summary>
        public static GPU GetNearestAvaibleGPU(Vector3 pos)
        {
            float distance = 20f;
            GPU target = null;
            for (int i = 0; i < GPUs.Length; i++)
            {
                if (GPUs[i].IsAvaible && Vector3.Distance(pos, GPUs[i].transform.position) < distance)
                {
                    distance = Vector3.Distance(pos, GPUs[i].transform.position);
                    target = GPUs[i];
                }
            }

            return target;
        }

        public static PlanePushbackPhysics GetNearestPushbackPhysics(Vector3 pos)
        {
            // Index 0 seeds the search, so an empty list throws. On equal distances the earlier
            // entry is kept.
            float distance = Vector3.Distance(PlanePushbackPhysics[0].transform.position, pos);
            int num = 0;
            for (int i = 1; i < PlanePushbackPhysics.Count; i++)
            {
                float calculatedDistance = Vector3.Distance(PlanePushbackPhysics[i].transform.position, pos);
                if (calculatedDistance < distance)
                {
                    distance = calculatedDistance;
                    num = i;
                }
            }

            return PlanePushbackPhysics[num];
        }
    }
}
