/*
 * Moves a spawned object back and forth along a chain of transforms at a fixed speed, reporting
 * each completed round trip. Initialize builds the point list from the inspector points followed
 * by the extra points passed in. StartObjectMovement spawns the object at the first point, over
 * the network or locally, and runs a coroutine on the parent MonoBehaviour. Each frame, that
 * coroutine checks whether the current target is reached, picks the next index and steps the
 * object along its forward axis. The parent must be set by Initialize before movement starts or
 * stops.
 */
namespace JalroRen.Vehicles
{
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using FishNet.Connection;
   using UnityEngine;

   [Serializable]
   public class PathMovement
   {
      #region Inspector

      [SerializeField]
      private float movementSpeed = 1f;

      [SerializeField]
      private float stopDistance = 0.1f;

      [SerializeField]
      private Transform[] ownerMovementPoints;

      [SerializeField]
      private Color movementPointColor = Color.yellow;

      #endregion

      /// <summary>
      /// Counts round trips, each finished when the object gets back to index 0. It is never reset,
      /// so it keeps counting across restarts.
      /// </summary>
      public int MovementCyclesDoneQuantity { get; private set; }
      /// <summary>
      /// Receives the new value of MovementCyclesDoneQuantity each time it is incremented.
      /// </summary>
      public Action<int> OnOneMovementCycleDone { get; set; }

      private List<Transform> allMovementPoints = new List<Transform>();
      private GameObject instance;

      private int currentMovementPointIndex;
      private Vector3 currentMovementPoint;
      /// <summary>
      /// True while indices climb toward the last point and false while they fall back toward 0.
      /// </summary>
      private bool isForwadMovement = true;
      private Coroutine movementCoroutine;

      private MonoBehaviour parent;
      private Enums.Prefab movingObjectName;

      public void Initialize(MonoBehaviour parent, Transform[] movementPointsToAdd, Enums.Prefab movingObjectName)
      {
         this.parent = parent;
         this.movingObjectName = movingObjectName;

         // Owner points come first, so they take the lowest indices, including the spawn point at
         // index 0.
         allMovementPoints.AddRange(ownerMovementPoints);
         allMovementPoints.AddRange(movementPointsToAdd);
      }

      public void Destroy()
      {
         parent = null;
         allMovementPoints.Clear();
      }

      public void StartObjectMovement()
      {
         // Targeting index 1 needs at least two points; with fewer, the list indexer throws.
         currentMovementPointIndex = 1;

         instance = LocalNetworkManager.GetInstance().MultiplayerEnabled
            ? EntityManager.GetInstance().SpawnObjectThroughNetwork(movingObjectName, allMovementPoints[0].position, (NetworkConnection)null)
            : EntityManager.GetInstance().CreateObject(movingObjectName, allMovementPoints[0].position);

         // Aims the new instance at point 1, which sets the forward axis the coroutine moves
         // along.
         SetCurrentMovementPoint();

         // Stops any coroutine still running before a new one starts, so two loops never drive
         // movement together.
         if (movementCoroutine != null)
         {
            parent.StopCoroutine(movementCoroutine);
         }

         movementCoroutine = parent.StartCoroutine(MovementCoroutine());
      }

      public void StopObjectMovement()
      {
         parent.StopCoroutine(movementCoroutine);
         movementCoroutine = null;

         UnityEngine.Object.Destroy(instance);
      }

      public void DrawGizmos()
      {
         Gizmos.color = movementPointColor;

         foreach (Transform movementPoint in allMovementPoints)
         {
            // Each sphere's radius is stopDistance, so it shows the zone in which a point counts
            // as reached.
            Gizmos.DrawSphere(movementPoint.position, stopDistance);
         }
      }

      private IEnumerator MovementCoroutine()
      {
         while (true)
         {
            if (IsMovementPointReached(currentMovementPoint))
            {
               // Reaching an end reverses direction. For example, with 3 points the order is
               // 0→1→2, then 2→1→0. Arriving at 0 flips back to forward and completes cycle 1.
               if (currentMovementPointIndex == allMovementPoints.Count - 1)
               {
                  isForwadMovement = false;
               }
               else if (currentMovementPointIndex == 0)
               {
                  isForwadMovement = true;
                  OnOneMovementCycleDone?.Invoke(++MovementCyclesDoneQuantity);
               }

               SwitchToNextMovementPoint(isForwadMovement);
            }

            // Position is never set to the target. The object moves along the facing that LookAt
            // gave it, at movementSpeed units per second, until it enters the stopDistance radius.
            instance.transform.position += movementSpeed * Time.deltaTime * instance.transform.forward;

            yield return null;
         }
      }

      private bool IsMovementPointReached(Vector3 movementPoint)
      {
         // Squared lengths avoid a square root: a stopDistance of 0.1 reaches at a squared
         // distance of 0.01 or less.
         return (movementPoint - instance.transform.position).sqrMagnitude <= stopDistance * stopDistance;
      }

      private void SwitchToNextMovementPoint(bool forwards)
      {
         if (forwards)
         {
            currentMovementPointIndex++;
         }
         else
         {
            currentMovementPointIndex--;
         }

         SetCurrentMovementPoint();
      }

      private void SetCurrentMovementPoint()
      {
         currentMovementPoint = allMovementPoints[currentMovementPointIndex].position;
         // Turning to face the new target is what steers the object, since the coroutine only
         // moves along forward.
         instance.transform.LookAt(currentMovementPoint);
      }
   }
}
