using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.Ropes
{
    /// <summary>The fuel pistol of a fuel truck, leading to the truck's cistern.</summary>
    public class FuelRope : RopeBase
    {
        [SerializeField] private Cistern cistern;

        public Cistern GetCistern() => cistern;
    }
}
