using UnityEngine;
using static JalroRen.Graphics.GraphicsUtilities;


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
