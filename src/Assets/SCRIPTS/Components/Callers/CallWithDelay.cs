/*
 * Invokes its event list after a set delay in scaled game time; each Execute call starts its own
 * coroutine, so overlapping calls fire once per call.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace JalroRen.Callers
{
    public class CallWithDelay : MonoBehaviour
    {
        [SerializeField] private float delay;

        [SerializeField] private UnityEvent toDo;

        public void Execute()
        {
            StartCoroutine(DelayExecutes());
        }

        private IEnumerator DelayExecutes()
        {
            yield return new WaitForSeconds(delay);

            toDo.Invoke();
        }
    }
}
