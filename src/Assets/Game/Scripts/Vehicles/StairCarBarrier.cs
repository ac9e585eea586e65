/*
 * Lets a character or a forced interaction slide a stair-car barrier by hand between a rest
 * position and a maximum position. The barrier stops short where a box cast finds an obstacle.
 * Initialize binds press, hold and release handlers and must run first. Press caches world-space
 * end points and the grab offset, and hold converts the pointer into a clamped fraction of that
 * path. Release classifies the final fraction into a position state and fires the matching
 * callback. FMOD events play grab, movement and release sounds along the way.
 */
namespace JalroRen.Vehicles
{
   using System;
   using UnityEngine;

   [Serializable]
   public class StairCarBarrier
   {
      #region Inspector

      [SerializeField]
      private Enums.Direction barrierType;

      [SerializeField]
      private Transform barrier;

      [SerializeField]
      private SingleInteraction barrierInteraction;

      /// <summary>
      /// Overwritten in Initialize by barrierMaxLocalTransform's local position, so the inspector
      /// value does not survive.
      /// </summary>
      [SerializeField]
      private Vector3 barrierMaxLocalPosition;

      [SerializeField]
      private Transform barrierMaxLocalTransform;

      [SerializeField]
      private bool debugEnabled;

      [SerializeField]
      private Color minFrontPositionColor = Color.cyan;

      [SerializeField]
      private Color maxFrontPositionColor = Color.green;

      [SerializeField]
      private Color maxAvailableDragPositionColor = new Color(1f, 0f, 0f, 0.5f);

      [SerializeField]
      private float pointSize = 1f;

      #endregion

      #region Private Fields

      private const float MovementMultiplicatorForSound = 200f;
      /// <summary>
      /// Mask for layer 14 alone. The box cast uses its complement, so it hits every layer except
      /// 14.
      /// </summary>
      private const int ExcludedLayers = 1 << 14;

      private BoxCollider interactionCollider;

      private Vector3 boxCastHalfSize;
      /// <summary>
      /// Offset from the grabbed point to the barrier pivot, fixed at press time. The pivot
      /// therefore keeps the same offset from the pointer instead of jumping to it.
      /// </summary>
      private Vector3 vectorFromGrabbingPositionToBarrierPivot;

      private Vector3 barrierMinLocalPosition;

      private Vector3 barrierMinWorldPosition;
      private Vector3 barrierMaxWorldPosition;

      private Vector3 barrierVectorFromMinToMaxPosition;
      private float barrierVectorFromMinToMaxMagnitude;

      private Vector3 localVectorFromBarrierPivotToFrontPosition;
      private Vector3 worldVectorFromBarrierPivotToFrontPosition;

      private Vector3 barrierMinFrontPosition;

      /// <summary>
      /// Largest reachable fraction of the min-to-max path, 1 when unobstructed. Recomputed every
      /// hold frame.
      /// </summary>
      private float maxPositionFraction;
      /// <summary>
      /// Barrier position as a fraction of the path, from 0 at the minimum to maxPositionFraction.
      /// </summary>
      private float positionFraction;

      private FmodEvent barrierGrabEvent;
      private FmodEvent barrierReleaseEvent;
      private FmodEvent barrierMoveEvent;

      private bool hasBeenGrabbed;

      private Action onBarrierMaximum;
      private Action onBarrierNotMaximum;

      #endregion

      #region Debug

      private Mesh mesh;

      #endregion

      #region Public Properties

      public Enums.PositionState barrierPositionState { get; private set; }

      #endregion

      #region Public Methods

      public void Initialize(FmodEvent barrierGrabEvent, FmodEvent barrierReleaseEvent, FmodEvent barrierMoveEvent,
         Action onBarrierMaximum, Action onBarrierNotMaximum)
      {
         barrierInteraction.SetClickActionDown(OnStartBarrierMovement);
         barrierInteraction.SetHoldClickAction(OnBarrierMovement);
         barrierInteraction.SetClickActionUp(OnStopBarrierMovement);

         // The barrier's local position at Initialize becomes the minimum end, so the barrier must
         // be at rest when this runs.
         barrierMinLocalPosition = barrier.localPosition;
         barrierMaxLocalPosition = barrierMaxLocalTransform.localPosition;

         // Path length in world units, scaled by the parent transform. It doubles as the box cast
         // distance, so a hit distance can be turned into a fraction.
         barrierVectorFromMinToMaxMagnitude =
            barrier.parent.TransformVector(barrierMaxLocalPosition - barrierMinLocalPosition).magnitude;
         // Half the collider depth along local z, which places the front face relative to the
         // pivot.
         localVectorFromBarrierPivotToFrontPosition =
            new Vector3(0f, 0f, barrier.GetComponent<BoxCollider>().size.z / 2f);

         this.barrierGrabEvent = barrierGrabEvent;
         this.barrierReleaseEvent = barrierReleaseEvent;
         this.barrierMoveEvent = barrierMoveEvent;

         this.barrierGrabEvent.Initialize();
         this.barrierReleaseEvent.Initialize();
         this.barrierMoveEvent.Initialize();

         this.onBarrierMaximum = onBarrierMaximum;
         this.onBarrierNotMaximum = onBarrierNotMaximum;

         interactionCollider = barrierInteraction.GetComponent<BoxCollider>();
         BoxCollider barrierCollider = barrier.GetComponent<BoxCollider>();

         // The box cast uses the barrier's own collider size, so it sweeps the barrier's volume
         // along the path.
         boxCastHalfSize = barrierCollider.size / 2f;

         InitializeDebug();
      }

      public void SetCondition(Delegates.Condition condition)
      {
         barrierInteraction.SetCondition(condition);
      }

      public Enums.Direction GetBarrierType()
      {
         return barrierType;
      }

      #endregion

      #region Private Methods

      private void OnStartBarrierMovement(Character character, Interactable.ForceInteractionData forceInteractionData)
      {
         // Enlarges the interaction collider while the barrier is held; release restores it to 1.
         Vector3 barrierInteractionSize = new Vector3(2f, 2f, 2f);
         interactionCollider.size = barrierInteractionSize;

         if (character != null)
         {
            character.SetHoldingInteraction(true);
         }

         // World end points and vectors are recomputed at each press from the current parent
         // transform, so they follow the car's pose at grab time.
         Transform barrierParent = barrier.parent;
         barrierMinWorldPosition = barrierParent.TransformPoint(barrierMinLocalPosition);
         barrierMaxWorldPosition = barrierParent.TransformPoint(barrierMaxLocalPosition);
         barrierVectorFromMinToMaxPosition = barrierMaxWorldPosition - barrierMinWorldPosition;
         worldVectorFromBarrierPivotToFrontPosition =
            barrier.TransformVector(localVectorFromBarrierPivotToFrontPosition);

         // A character supplies its own interaction hit. Without one, the point comes from the
         // forced interaction data.
         Vector3 raycastHitPoint = character != null ? character.InteractionHit.point : forceInteractionData.RaycastHitPoint;
         Vector3 barrierPosition = barrier.position;

         vectorFromGrabbingPositionToBarrierPivot = barrierPosition - raycastHitPoint;
         barrierMinFrontPosition = barrierMinWorldPosition + worldVectorFromBarrierPivotToFrontPosition;

         ManageBarrierGrabAudio(barrierPosition);
      }

      private void OnBarrierMovement(Character character, Interactable.ForceInteractionData forceInteractionData)
      {
         Vector3 barrierPivotTranslation =
            Utility.CalculateBarrierPivotTranslation(character != null ? character.InteractionHit.point : forceInteractionData.RaycastHitPoint,
               vectorFromGrabbingPositionToBarrierPivot, barrierMinWorldPosition);

         maxPositionFraction = 1f;

         // Sweeps from the minimum along the path. For example, with a path of 2 units and a hit
         // at 0.5, the cap becomes 0.25.
         if (Physics.BoxCast(barrierMinWorldPosition, boxCastHalfSize, barrierVectorFromMinToMaxPosition,
            out RaycastHit carHit, barrier.rotation, barrierVectorFromMinToMaxMagnitude, ~ExcludedLayers))
         {
            maxPositionFraction = carHit.distance / barrierVectorFromMinToMaxMagnitude;
         }

         // The previous fraction is kept so the movement sound can scale with how far the barrier
         // moved this frame.
         float previousPositionFraction = positionFraction;
         positionFraction = Utility.CalculatePositionFraction(barrierPivotTranslation, barrierVectorFromMinToMaxPosition);
         // Clamping keeps the barrier between the rest position and the first obstacle, whatever
         // the pointer does.
         positionFraction = Mathf.Clamp(positionFraction, 0f, maxPositionFraction);

         if (character != null)
         {
            if (character.Raycast().point == Vector3.zero)
            {
               UnityEngine.Debug.Log("Zero");
               return;
            }
         }

         // Places the barrier directly on the min-to-max segment from the clamped fraction.
         barrier.position = Vector3.Lerp(barrierMinWorldPosition, barrierMaxWorldPosition, positionFraction);

         // A frame change of 0.01 gives the sound a movement parameter of 2, after the multiplier
         // of 200.
         ManageBarrierMoveAudio(Mathf.Abs(positionFraction - previousPositionFraction));
      }

      private void OnStopBarrierMovement(Character character, Interactable.ForceInteractionData forceInteractionData)
      {
         Vector3 barrierInteractionSize = new Vector3(1f, 1f, 1f);
         interactionCollider.size = barrierInteractionSize;

         if (character != null)
         {
            character.SetHoldingInteraction(false);
         }

         // Zero is checked first, so when an obstacle caps the fraction at 0 the state is Minimal
         // and not Maximal. Maximal compares against the reachable cap, not 1.
         if (Mathf.Approximately(positionFraction, 0f))
         {
            onBarrierNotMaximum?.Invoke();
            barrierPositionState = Enums.PositionState.Minimal;
         }
         else if (Mathf.Approximately(positionFraction, maxPositionFraction))
         {
            onBarrierMaximum?.Invoke();
            barrierPositionState = Enums.PositionState.Maximal;
         }
         else
         {
            onBarrierNotMaximum?.Invoke();
            barrierPositionState = Enums.PositionState.Middle;
         }

         ManageReleaseAudio();
      }

      private void ManageBarrierGrabAudio(Vector3 barrierPosition)
      {
         // hasBeenGrabbed lets release audio run only after a grab. The looping move sound is
         // attached to the barrier so it follows it.
         barrierGrabEvent.PlayOneShoot(barrierPosition);
         hasBeenGrabbed = true;

         barrierMoveEvent.AttachToTransfrom(barrier);
         barrierMoveEvent.Play();
      }

      public void ManageBarrierMoveAudio(float deltaMovement)
      {
         barrierMoveEvent.SetParameter(FmodEvent.Parameters.Movement.ToString(), deltaMovement * MovementMultiplicatorForSound);
      }

      private void ManageReleaseAudio()
      {
         if (hasBeenGrabbed)
         {
            barrierMoveEvent.Stop();
            barrierReleaseEvent.PlayOneShoot(barrier.position);
            hasBeenGrabbed = false;
         }
      }

      private void InitializeDebug()
      {
         // Only mesh is used instead of the whole game object, cause unknown errors occur when the game object is deactivated
         mesh = barrier.GetComponent<MeshFilter>().mesh;
      }

      #endregion

      #region Debug

      /// <summary>
      /// Draws the front face at both path ends and a translucent copy of the barrier mesh at the
      /// furthest reachable spot. All of these use values cached by the last press and hold, so
      /// they stay at default values until the first grab.
      /// </summary>
      public void Debug()
      {
         if (!debugEnabled) return;

         Gizmos.color = minFrontPositionColor;
         Gizmos.DrawSphere(barrierMinFrontPosition, pointSize);
         Gizmos.color = maxFrontPositionColor;
         Gizmos.DrawSphere(barrierMinFrontPosition + barrierVectorFromMinToMaxPosition, pointSize);

         Gizmos.color = maxAvailableDragPositionColor;
         Vector3 maxAvailablePosition = barrierMinWorldPosition + barrierVectorFromMinToMaxPosition * maxPositionFraction;
         Gizmos.DrawMesh(mesh, maxAvailablePosition, barrier.rotation, barrier.lossyScale);
      }

      #endregion
   }
}
