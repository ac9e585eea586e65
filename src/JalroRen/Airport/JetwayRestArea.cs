/*
 * Tests whether the linked jetway's rest-check transform lies strictly closer to this object than
 * maxDistance; a distance exactly equal to it fails.
 */
using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.Airport
{
    public class JetwayRestArea : MonoBehaviour
    {
        [field: SerializeField] public GameObject AreaVisualization {get; private set;}

        [SerializeField] private float maxDistance;
        [SerializeField] private JetWayController jetway;

        public bool Check()
        {
            return Vector3.Distance(transform.position, jetway.RestAreaCheckPos.position) < maxDistance;
        }
    }
}
