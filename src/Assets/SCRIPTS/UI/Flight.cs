/*
 * Holds one scheduled flight's details: whether it is an arrival, its name, time, city, parking
 * spot, its list of tasks, and the tablet row and plane linked to it later.
 */
using static Enums;
using UnityEngine;

namespace JalroRen.UI
{
    public class Flight
    {
        public bool Arrival { get; private set; }
        public string Name { get; private set; }
        public string Time { get; private set; }
        public System.DateTime Date { get; private set; } 
        public string CityName { get; private set; }
        public string ParkingName { get; private set; }
        public System.Collections.Generic.List<FlightTask> tasks { get; private set; }
        public Plane Plane { get; set; }
        public FlightTabletRaw FlightTabletRaw { get; private set; }

        public bool Completed { get; set; }

        public Flight(bool arrival, System.DateTime time, string name, string cityName, string parkingName, System.Collections.Generic.List<FlightTask> tasks)
        {
            this.Arrival = arrival;
            // Time keeps only the short time text for display, while Date keeps the full DateTime
            // passed in.
            this.Time = time.ToShortTimeString();
            this.Date = time;
            this.Name = name;
            this.CityName = cityName;
            this.ParkingName = parkingName;
            this.tasks = tasks;
        }

        /// <summary>
        /// Links the flight to its tablet row after construction, because the constructor does not
        /// take one.
        /// </summary>
        public void Initialize(FlightTabletRaw flightTabletRaw)
        {
            FlightTabletRaw = flightTabletRaw;
        }
    }
}
