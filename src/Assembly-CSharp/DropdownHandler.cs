/*
 * Disables the graphics settings scroll while this object is enabled and re-enables it when the
 * object is disabled.
 */
using JalroRen.Graphics.Common;
using UnityEngine;

public class DropdownHandler : MonoBehaviour
{
    [SerializeField] GraphicsSettings graphicsSettings = null;


    private void OnEnable()
    {
        graphicsSettings?.DisableScroll();
    }

    private void OnDisable()
    {
        graphicsSettings?.EnableScroll();
    }
}
