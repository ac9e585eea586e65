/*
 * Holds one location: an ICAO code, latitude, longitude, an integer GMT offset and a scene
 * orientation offset. The setters are private, so all values are set once through the constructor.
 */
using UnityEngine;

namespace JalroRen.Location {
    public class LocationData {

        public string ICAO { get; private set; }
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public int GMTTimeOffset { get; private set; }
        public float SceneOrientationOffset { get; private set; }

        public LocationData (string icao, double latitude, double longitude, int gmtTime, float orientationOffset) {
            ICAO = icao;
            Latitude = latitude;
            Longitude = longitude;
            GMTTimeOffset = gmtTime;
            SceneOrientationOffset = orientationOffset;
        }
    }
}
