/*
 * Stores the given location in a static field, so every script reads the same LocationData.
 */
using UnityEngine;

namespace JalroRen.Location {
    public class LocationSystem : MonoBehaviour
    {
        public static LocationData LocationData;

        public void Initialize(LocationData locationData) {
            LocationData = locationData;
        }
    }
}
