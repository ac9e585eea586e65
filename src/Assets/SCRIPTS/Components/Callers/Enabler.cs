/*
 * Invokes its event list each time this component becomes enabled, the first time included.
 */
using UnityEngine;
using UnityEngine.Events;

namespace JalroRen.Callers
{
    public class Enabler : MonoBehaviour
    {
        [SerializeField] private UnityEvent onEnable;

        private void OnEnable()
        {
            onEnable.Invoke();
        }
    }
}
