/*
 * Invokes an inspector-assigned event list when the component awakes, and offers helpers such
 * lists can target: detaching from the parent, setting one layer on the whole hierarchy, and
 * activating an object after one second.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.Video;

namespace JalroRen.Callers
{
    public class Awaker : MonoBehaviour
    {

        [SerializeField] UnityEvent toDo;

        public void Awake()
        {
            Execute();
        }

        public virtual void Execute()
        {
            toDo.Invoke();
        }

        public void Unparent()
        {
            transform.SetParent(null);
        }

        public void SetLayer(int value)
        {
            gameObject.layer = value;
            // Inactive children are skipped here, since includeInactive is left at false, so they
            // keep their old layer.
            foreach (var item in GetComponentsInChildren<Transform>())
            {
                item.gameObject.layer = value;
            }
        }

        public void TurnOnWithDelay(GameObject go)
        {
            IEnumerator OnwithDelay()
            {
                yield return new WaitForSeconds(1);
                go.SetActive(true);
            }
            StartCoroutine(OnwithDelay());
        }

    }
}
