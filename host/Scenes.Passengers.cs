// The shuttle bus that takes passengers between stand 1 and the terminal's gate: its doors, where passengers step in
// and out, and the passengers seen inside.
using JalroRen.Graphics.Simulation;
using UnityEngine;
using static SceneWiring;

public static partial class Scenes
{
    /// <summary>The shuttle bus, parked: NWH's vehicle with the game's controller (which finds the bus when it wakes), two
    /// doors on its left side that the driver opens and closes, the place at the front door where boarding passengers step
    /// in (its despawn area) and leaving ones step out, and the crowd seen inside.</summary>
    public static ShuttleBus ShuttleBus(Transform parent, Vector3 at)
    {
        var vehicle = Drivable("ShuttleBus", parent, at, 0, false);
        vehicle.gameObject.AddComponent<NWH.NPhysics.NRigidbody>(); // the body NWH's vehicle moves, whose speed the bus reads
        var bus = vehicle.gameObject.AddComponent<ShuttleBus>();
        var inside = Crowd("Passengers", bus.transform, Vector3.zero, 4, false);
        var seats = Make<SittingArea>("Seats", inside.transform); // a row of seats; who finds none stands
        seats.fromRaw = new Vector3(-1, 0, -4);
        seats.toRaw = new Vector3(-1, 0, 4);
        Set(inside, "sittingAreas", new[] { seats });
        seats.gameObject.SetActive(true);
        inside.gameObject.SetActive(true);
        Set(bus, "crowd", inside);
        Set(bus, "leftDoors", new[] { BusDoor(bus.transform, new Vector3(-1.5f, 0, 3)), BusDoor(bus.transform, new Vector3(-1.5f, 0, -3)) });
        var door = Place("PassengerDoor", bus.transform, new Vector3(-3, 0, 3));
        Set(bus, "passengerDespawn", door);
        Set(bus, "passengerSpawnPositions", new[] { door });
        var boarding = Area("BoardingArea", bus.transform, new Vector3(2, 4, 2), Enums.AreaObject.Passenger);
        boarding.transform.localPosition = door.localPosition;
        Set(bus, "despawnArea", boarding);
        Marker(Fill(bus), Enums.AreaObject.Cobus);
        vehicle.gameObject.SetActive(true);
        return bus;
    }

    /// <summary>A bus door: its animator opens it when IsOpen is set and closes it when unset, telling the door at the end.</summary>
    static ShuttleBusDoor BusDoor(Transform bus, Vector3 at)
    {
        var door = Make<ShuttleBusDoor>("Door", bus);
        door.transform.localPosition = at;
        var graph = new RuntimeAnimatorController();
        foreach (var (name, next, done, ifNot) in new[] { ("Closed", "Open", Enums.AnimationEvent.DoorClosed, false), ("Open", "Closed", Enums.AnimationEvent.DoorOpen, true) })
        {
            var state = new AnimatorState { name = name, motion = new AnimationClip { length = 1 } };
            state.motion.AddEvent(new AnimationEvent { time = 1, functionName = "ReceiveAnimationEvent", intParameter = (int)done });
            state.transitions.Add(new AnimatorStateTransition { destinationState = next, parameter = "IsOpen", ifNot = ifNot });
            graph.states.Add(state);
        }
        door.gameObject.AddComponent<Animator>().runtimeAnimatorController = graph;
        Fill(door).gameObject.SetActive(true);
        return door;
    }
}
