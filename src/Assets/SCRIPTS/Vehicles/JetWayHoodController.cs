/*
 * Animates a jetway hood by tweening four blend shapes on a skinned mesh from their current
 * weights to 0 or 100, while box casts watch for the plane body. When extending, CheckCollision is
 * hooked to Updater.onUpdate and latches a flag for each corner as soon as its checker hits an
 * object tagged PlaneBody. The tween then stops writing that corner's blend shape, so each corner
 * halts where it met the fuselage. FinalizeAnimation removes the hook and turns the animator off,
 * and the two notify methods report a finished extension or retraction to the parent
 * JetWayController.
 */
using UnityEngine;

namespace JalroRen.Vehicles
{
    [RequireComponent(typeof(Animator))]
    public class JetWayHoodController : MonoBehaviour
    {
        [Header("Base Refs: ")]
        [SerializeField] private Animator hoodAnimator;
        [SerializeField] private SkinnedMeshRenderer skin;
        [Header("Options: ")]
        [SerializeField, Tooltip("Total animation time in sec.")] private uint animationTime = 10;
        [Header("Collision Refs: ")]
        [SerializeField] private BoxCast baseCheckerL;
        [SerializeField] private BoxCast baseCheckerR;
        [SerializeField] private BoxCast topCheckerL;
        [SerializeField] private BoxCast topCheckerR;

        private JetWayController jetWayController;
        private LTDescr tween;

        /// <summary>
        /// One latch per corner (left/right, top/base); true means that corner touched the plane
        /// and its blend shape stays frozen for the rest of the current animation.
        /// </summary>
        private bool LTCol, RTCol, LBCol, RBCol;

        private readonly int BackwardsHash = Animator.StringToHash("Backwards");
        private readonly string PlaneTag = "PlaneBody";

        private void Awake()
        {
            jetWayController = GetComponentInParent<JetWayController>();
        }

        private void Reset()
        {
            hoodAnimator = GetComponent<Animator>();
        }

        public void AnimateHood(bool backwards = false)
        {
            // Flags are cleared first so a new animation starts with every corner free; collision
            // checks are hooked only when extending, so retracting moves all four corners
            // unchecked.
            ResetCollisionChecks();
            if (!backwards)
                Updater.onUpdate += CheckCollision;

            hoodAnimator.SetBool(BackwardsHash, backwards);
            CommonFunctions.SetAnimatorState(hoodAnimator, true);

            int to = backwards ? 0 : 100;

            // Start weights are captured once and the tween lerps from them, e.g. a start of 40
            // extending to 100 gives 70 at the halfway value 0.5.
            float lb = skin.GetBlendShapeWeight(0);
            float rb = skin.GetBlendShapeWeight(1);
            float lt = skin.GetBlendShapeWeight(2);
            float rt = skin.GetBlendShapeWeight(3);

            tween = LeanTween.value(0, 1, animationTime).setOnUpdate(value =>
            {
                if (!LBCol)
                    skin.SetBlendShapeWeight(0, Mathf.Lerp(lb, to, value));

                if (!RBCol)
                    skin.SetBlendShapeWeight(1, Mathf.Lerp(rb, to, value));

                if (!LTCol)
                    skin.SetBlendShapeWeight(2, Mathf.Lerp(lt, to, value));

                if (!RTCol)
                    skin.SetBlendShapeWeight(3, Mathf.Lerp(rt, to, value));
            }).setOnComplete(() => tween = null);
        }

        /// <summary>
        /// Only checkers whose flag is still clear are asked again, so a corner that has hit stays
        /// stopped even if the contact later ends.
        /// </summary>
        private void CheckCollision(float f)
        {
            if (!LBCol)
                LBCol = baseCheckerL.Check(baseCheckerL.transform.forward, 1, PlaneTag);
            if (!RBCol)
                RBCol = baseCheckerR.Check(baseCheckerR.transform.forward, 1, PlaneTag);
            if (!LTCol)
                LTCol = topCheckerL.Check(topCheckerL.transform.forward, 1, PlaneTag);
            if (!RTCol)
                RTCol = topCheckerR.Check(topCheckerR.transform.forward, 1, PlaneTag);
        }

        private void ResetCollisionChecks()
        {
            LTCol = RTCol = LBCol = RBCol = false;
        }

        public void FinalizeAnimation()
        {
            Updater.onUpdate -= CheckCollision;
            CommonFunctions.SetAnimatorState(hoodAnimator, false);
        }

        public void NotifyHoodFinished()
        {
            jetWayController.CompleteHoodExtension();
        }

        public void NotifyHoodFinishedBackwards()
        {
            jetWayController.CompleteHidingHood();
        }
    }
}
