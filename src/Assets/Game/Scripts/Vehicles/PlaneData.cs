/*
 * Editor-created asset holding per-plane-type settings: wheel placement, cone and chock counts,
 * tanker sizes and luggage capacity.
 */
namespace JalroRen.Vehicles
{
   using UnityEngine;

   [CreateAssetMenu(menuName = "Plane Data")]
   public class PlaneData : ScriptableObject
   {
      public Enums.Plane planeType;
      public float frontWheelDistanceToPivot;
      public bool wheelB737 = true;

      public int conesCount;
      public int chocksCount;

      public float centralTankerSize;
      public float sideTankerSize;

      public int luggageMaxCount;
   }
}
