// The pushback crew's supervisor: where he works at the plane and at the towbar, and his prefab (the headset cable he
// plugs into the plane, his hands' IK and the moves he plays, each telling the pushback task when it ends); the area
// ahead of the plane that the tug and towbar leave after the pushback.
using System.Collections.Generic;
using UnityEngine;
using static SceneWiring;

public static partial class Scenes
{
    static PushbackPlace PushbackPlace(Transform parent, Enums.PushbackState state, Vector3 at)
        => (PushbackPlace)New(typeof(PushbackPlace), "state", state, "place", Place(state.ToString(), parent, at));

    /// <summary>At the plane (its nose wheel at the body's origin): the GPU flap left of the wheel (the headset's plug), the
    /// bypass pin at the wheel and the place beside the tug's cab where the supervisor shows the pin to the driver.</summary>
    static IEnumerable<PushbackPlace> SupervisorPlaces(Transform plane) => new[]
    {
        PushbackPlace(plane, Enums.PushbackState.Flap, new Vector3(-1.5f, 0, 1)),
        PushbackPlace(plane, Enums.PushbackState.BypassPinPlace, new Vector3(1, 0, 0.5f)),
        PushbackPlace(plane, Enums.PushbackState.BypassPinShowPlace, new Vector3(-4, 0, 6)),
    };

    /// <summary>At the towbar: beside its plane end, where the supervisor unhooks it, and at its pump.</summary>
    static List<PushbackPlace> TowbarPlaces(Transform towbar) => new List<PushbackPlace>
    {
        PushbackPlace(towbar, Enums.PushbackState.PlaneWheelTowbar, new Vector3(1, 0, -1.5f)),
        PushbackPlace(towbar, Enums.PushbackState.PumpPlace, new Vector3(1, 0, 0)),
    };

    /// <summary>The area ahead of the nose wheel that the tug and the towbar leave once the towbar is off.</summary>
    static void VehicleFreeArea(Plane plane)
    {
        var area = (CheckArea)Get(plane, "vehicleFreeArea");
        area.transform.localPosition = new Vector3(0, 0, 6);
        Set(area, "colliderSize", new Vector3(12, 6, 16));
        area.AddAllowed(Enums.AreaObject.Tug);
        area.AddAllowed(Enums.AreaObject.Towbar);
    }

    /// <summary>The supervisor: the crew's walker with his headset cable, his hands' IK and his moves. A move starts on its
    /// trigger (the lever's while its bool is set) and tells the task its state as it ends (the lever's each second).</summary>
    static NPCCharacter SupervisorPrefab(Transform prefabs)
    {
        var npc = NpcPrefab(prefabs, "Supervisor");
        var headset = Make("Headset", npc.transform).ChildActive().AddComponent<JalroRen.Ropes.RopeBase>();
        Set(npc.gameObject.AddComponent<Supervisor>(), "headsetRope", headset);
        Set(npc, "animationSettings", new NPCCharacter.AnimationSettings { walkingSpeedMultiplier = 0.5f, stayDistanceThreshold = 0.2f,
            lHandIK = Make<UnityEngine.Animations.Rigging.ChainIKConstraint>("LeftHandIK", npc.transform), rHandIK = Make<UnityEngine.Animations.Rigging.ChainIKConstraint>("RightHandIK", npc.transform) });
        var graph = new RuntimeAnimatorController();
        var idle = new AnimatorState { name = "Idle" };
        graph.states.Add(idle);
        foreach (var (move, told) in new[] { ("OpenFlap", Enums.PushbackState.FlapOpen), ("PluginCoord", Enums.PushbackState.PinInsert), ("PlugOutCoord", Enums.PushbackState.PinInsert),
            ("CloseFlap", Enums.PushbackState.FlapClose), ("DetachTowbar", Enums.PushbackState.TowbarDisconnect), ("DetachPin", Enums.PushbackState.BypassPinTake),
            ("ShowPin", Enums.PushbackState.BypassPinShow), ("PullLever", Enums.PushbackState.Pump) })
        {
            bool lever = move == "PullLever";
            idle.transitions.Add(new AnimatorStateTransition { destinationState = move, parameter = move });
            var state = new AnimatorState { name = move, motion = new AnimationClip { length = 1 } };
            state.behaviours.Add(Set(Set(Set(ScriptableObject.CreateInstance<NPCTaskBehaviour>(), "state", told), "checkOnUpdate", lever), "updateRate", 1f));
            state.transitions.Add(new AnimatorStateTransition { destinationState = "Idle", parameter = lever ? move : null, ifNot = lever, hasExitTime = !lever });
            graph.states.Add(state);
        }
        npc.GetComponentInChildren<Animator>().runtimeAnimatorController = graph;
        return npc;
    }
}
