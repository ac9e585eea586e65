/*
 * Invokes its event list whenever this component gets disabled, destruction included.
 */
using UnityEngine;
using UnityEngine.Events;

namespace JalroRen.Callers
{
    public class Disabler : MonoBehaviour
    {
        [SerializeField] private UnityEvent onDisable;

        private void OnDisable()
        {
            onDisable.Invoke();
        }
    }
}
