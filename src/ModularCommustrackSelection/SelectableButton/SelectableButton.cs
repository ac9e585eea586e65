/*
 * Abstract base for buttons that keep an isActive flag and implement their own OnSelection
 * response.
 */
using UnityEngine;

namespace JalroRen.SelectableButton
{
    public abstract class SelectableButton : MonoBehaviour
    {
        protected bool isActive;
    
        public abstract void OnSelection();

    }
}
