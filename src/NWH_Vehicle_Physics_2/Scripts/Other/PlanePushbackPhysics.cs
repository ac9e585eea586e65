/*
 * Steers a towed plane's nose gear toward a connected towbar. Each frame while connected, the
 * front wheel and the wheel column turn toward the towbar on the horizontal plane, and the plane's
 * wheels rotate in proportion to towbar speed. This runs in single-player, or in multiplayer only
 * on the owner of the network object. Connecting disables a front collider and disconnecting
 * enables it again.
 */
namespace JalroRen.Vehicles
{
   using FishNet.Object;
   using UnityEngine;

   public class PlanePushbackPhysics : MonoBehaviour
   {
      #region Inspector

      [SerializeField]
      private GameObject frontCollider;

      [SerializeField]
      private Transform wheelColumn;

      #endregion

      #region Public Properties

      /// <summary>
      /// Reads through to the towbar, so it is only usable while one is connected.
      /// </summary>
      public float Speed
      {
         get => towbar.Speed;
      }

      /// <summary>
      /// Assigned from outside. Update needs it to be set whenever a towbar is connected.
      /// </summary>
      public Plane Plane { get; set; }

      #endregion

      #region Private Fields

      private NetworkObject networkObject = null;
      private Towbar towbar;

      #endregion

      #region Life Cycle

      private void Awake()
      {
         networkObject = GetComponent<NetworkObject>();
      }

      private void Update()
      {
         if (towbar != null)
         {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled == false || networkObject.IsOwner == true)
            {
               // Each target keeps the transform's own height, so LookAt turns only around the
               // vertical axis and does not tilt.
               Plane.GetFrontWheel().LookAt(new Vector3(
                  towbar.transform.position.x,
                  Plane.GetFrontWheel().position.y,
                  towbar.transform.position.z));

               wheelColumn.LookAt(new Vector3(
                  towbar.transform.position.x,
                  wheelColumn.position.y,
                  towbar.transform.position.z));

               // Wheel rotation is scaled by 5 from the towbar speed; a speed of 2 gives 10.
               Plane.RotateWheelsAngle(Speed * 5f);
            }
         }
      }

      #endregion

      #region Public Methods

      public void ConnectToTowbar(Towbar towbar)
      {
         this.towbar = towbar;
         frontCollider.SetActive(false);
      }

      public void DisconnectFromTowbar()
      {
         towbar = null;
         frontCollider.SetActive(true);
      }

      #endregion
   }
}
