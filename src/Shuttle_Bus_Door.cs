/*
 * Opens and closes a door through an Animator bool, enabling a NavMeshLink while opening and
 * disabling it while closing. IsOpen changes only when the animation reports DoorOpen or
 * DoorClosed through ReceiveAnimationEvent. Open and Close therefore check the finished animation
 * state, not the last requested one.
 */
using UnityEngine;
using Unity.AI.Navigation;

public class ShuttleBusDoor : MonoBehaviour, IAnimationReceiver
{
    [SerializeField] NavMeshLink navMeshLink;

    Animator anim;
    static readonly int IsOpenHash = Animator.StringToHash("IsOpen");

    public bool IsOpen { get; private set; } = false;
    public bool SideIsOpen { get; private set; } = false;

    public Animator Anim => anim;

    private void Awake()
    {
        anim = GetComponent<Animator>();
    }

    public void Open()
    {
        if (IsOpen)
            return;

        navMeshLink.enabled = true;
        anim.SetBool(IsOpenHash, true);
    }

    public void Close()
    {
        if (!IsOpen)
            return;

        navMeshLink.enabled = false;
        anim.SetBool(IsOpenHash, false);
    }

    public void ReceiveAnimationEvent(Enums.AnimationEvent eventName)
    {
        switch (eventName)
        {
            case Enums.AnimationEvent.DoorOpen:
                IsOpen = true;
                break;
            // Any other event value falls through the switch and leaves IsOpen unchanged.
            case Enums.AnimationEvent.DoorClosed:
                IsOpen = false;
                break;
        }
    }
}
