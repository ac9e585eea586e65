/*
 * On enable, copies the RectMask2D softness into the image's rendering material as X and Y
 * softness floats; Reset fills the mask reference in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectMask2D))]
public class ImageMask : MonoBehaviour
{
    [SerializeField] private RectMask2D mask;
    [SerializeField] private Image image;


    private void OnEnable()
    {
        image.GetModifiedMaterial(image.materialForRendering).SetFloat("_MaskSoftnessX", mask.softness.x);
        image.GetModifiedMaterial(image.materialForRendering).SetFloat("_MaskSoftnessY", mask.softness.y);
    }

    private void Reset()
    {
        mask = GetComponent<RectMask2D>();
    }
}
