/*
 * LightInstance that reruns Initialize every time the component is enabled.
 */
using UnityEngine;
using static GraphicsUtilities;


namespace JalroRen.Graphics
{
    public class LightInstanceDynamic : LightInstance
    {
        private void OnEnable()
        {
            Initialize();
        }
 
    }
}
