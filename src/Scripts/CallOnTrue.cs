/*
 * Invokes the Inspector-assigned UnityEvent only when Execute receives true; false does nothing.
 */
using UnityEngine;
using UnityEngine.Events;

public class CallOnTrue : MonoBehaviour
{
	[SerializeField] private UnityEvent toDo;
	public void Execute(bool value)
	{
        if (value)
        {
			toDo.Invoke();
        }
    }
}
