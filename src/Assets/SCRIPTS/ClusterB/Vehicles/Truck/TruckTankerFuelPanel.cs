using UnityEngine;

/// <summary>The fuel panel inside the tanker's side door, shown while the door is open.</summary>
public class TruckTankerFuelPanel : MonoBehaviour
{
}
