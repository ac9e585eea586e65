/*
 * Fires the serialized UnityEvent from Unity's OnMouseDown message when this object's collider is
 * clicked.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnMouseClick : MonoBehaviour
{
    [SerializeField] private UnityEvent toDo;

    public void OnMouseDown()
    {
        toDo.Invoke();
    }
}
