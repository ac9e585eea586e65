/*
 * Defines an empty MonoBehaviour component that adds no fields, methods or behavior.
 */
using UnityEngine;
using NWH.VehiclePhysics2;
using UnityEngine.Rendering;
using Unity.AI.Navigation;
using UnityEngine.UI;
using UnityEngine.Animations.Rigging;
using UnityEngine.AI;


public class GamingRuntimeManager: MonoBehaviour
{
}
