using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.Ropes
{
    /// <summary>The fuel hose of a tanker: a rope that belongs to the tanker's cistern.</summary>
    public class FuelRope : RopeBase
    {
        [SerializeField] private Cistern cistern;

        public Cistern GetCistern()
        {
            if (cistern == null)
            {
                cistern = GetComponentInParent<Cistern>();
            }
            return cistern;
        }
    }
}
