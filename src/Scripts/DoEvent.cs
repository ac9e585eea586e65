/*
 * Fires the serialized UnityEvent every time InvokeToDo is called, unconditionally.
 */
using UnityEngine;
using UnityEngine.Events;
public class DoEvent : MonoBehaviour
{
    [SerializeField] private UnityEvent toDo;

	public void InvokeToDo()
	{
		toDo.Invoke();
	}
}
