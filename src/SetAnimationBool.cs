/*
 * Sets the configured Animator bool parameter to the value passed to Use.
 */
using UnityEngine;

public class SetAnimationBool : MonoBehaviour
{
    [SerializeField] private Animator anim;
    [SerializeField] private string boolName;

    public void Use(bool value)
    {
        anim.SetBool(boolName, value);
    }
}
