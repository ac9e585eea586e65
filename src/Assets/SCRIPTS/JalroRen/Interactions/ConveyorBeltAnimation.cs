/*
 * Scrolls the belt texture by adding to a Y offset each frame and writing it to the "_Offset"
 * property of one material slot on every belt renderer through a shared MaterialPropertyBlock. It
 * uses the same direction value type as the belt physics, so a reversed belt scrolls the other
 * way.
 */
using UnityEngine;

namespace JalroRen.Interactions
{
    public class ConveyorBeltAnimation : MonoBehaviour
    {
        [SerializeField]
        private MeshRenderer[] beltRenderers;
        [SerializeField]
        private float beltAnimationSpeed;

        [SerializeField]
        private int matIndex = 1;

        [SerializeField]
        private FloatValue direction;

        private Vector4 currentBeltOffset = new Vector4(0, 0, 0, 0);
        private MaterialPropertyBlock prop;

        private void Awake()
        {
            if (prop == null)
                prop = new MaterialPropertyBlock();
            // Seeds the block from the first renderer's current values so that other properties
            // survive. At least one renderer is required.
            beltRenderers[0].GetPropertyBlock(prop, matIndex);
        }

        private void Update()
        {
            // The offset keeps accumulating and is never wrapped.
            currentBeltOffset.y += beltAnimationSpeed * Time.deltaTime * direction.Value;
            prop.SetVector("_Offset", currentBeltOffset);
            foreach (var x in beltRenderers)
            {
                x.SetPropertyBlock(prop, matIndex);
            }
        }
    }
}
