using UnityEngine;

namespace JalroRen.Graphics
{
    /// <summary>
    /// Global stencil value that interiors (plane cabin, jetway) set so the weather is not drawn inside them.
    /// </summary>
    public static class InteriorStencil
    {
        public static readonly int SHADER_INTERIORSTENCIL = Shader.PropertyToID("_InteriorStencil");

        public static void Reset()
        {
            Shader.SetGlobalFloat(SHADER_INTERIORSTENCIL, 0);
        }
    }
}
