/*
 * Shows or hides a flare by switching the assigned MeshRenderer's enabled flag through
 * ToggleVisibility.
 */
using JalroRen.Graphics.Common;

using UnityEngine;

namespace JalroRen.Graphics
{
    public class Flare : MonoBehaviour
    {
        [SerializeField] private MeshRenderer renderer;

        private void Reset()
        {
            SetHidden();
        }

        public void SetHidden()
        {
        }

        public void ToggleVisibility(bool value)
        {
            renderer.enabled = value;
        }

    }
}
