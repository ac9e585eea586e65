/*
 * A networked cart that carries a bag along a path and tips it off. Initialize places the cart on
 * a path element at a distance and sets DropOnDistance to float.MaxValue. Rotate runs a tween
 * sequence: it fires onLuggageDrop, tilts the rotator to RotateDirection degrees about Z over 0.2
 * s, waits 2 s, fires onComeBack, and tilts back to zero over 0.2 s.
 */
using FishNet.Object;
using JalroRen.Luggage;
using UnityEngine;
using UnityEngine.Events;

public class LuggageCart : NetworkBehaviour
{
    [SerializeField] private Transform rotator;
    [SerializeField] private UnityEvent onLuggageDrop;
    [SerializeField] private UnityEvent onComeBack;
    
    [field:SerializeField] public Transform BagSpawnPoint { get; private set; }
    [field:SerializeField] public float Distance { get; set; }
    [field:SerializeField] public float DropOnDistance { get; set; }

    public float TotalDistance { get; set; }
    [field:SerializeField] public PathElement CurrentPathElement { get; set; }
    [field:SerializeField] public int CurrentPathElementIndex { get; set; }

    public float RotateDirection { get; set; }
    
    [field:SerializeField] public Rigidbody BagRigidbody { get; set; }
    [field:SerializeField] public JalroRen.Luggage.FollowPosition BagFollowPosition { get; set; }

    public void Initialize(PathElement pathElement, int pathElementIndex, float distance)
    {
        CurrentPathElement = pathElement;
        CurrentPathElementIndex = pathElementIndex;
        this.Distance = distance;
        DropOnDistance = float.MaxValue;
    }

    public void Rotate()
    {
        LTSeq sequence = LeanTween.sequence();
        sequence.append(() =>
        {
            onLuggageDrop?.Invoke();
        });
        // RotateDirection is an angle in degrees, so for example -45 tips the rotator 45 degrees
        // one way and 45 the other.
        sequence.append(LeanTween.rotateLocal(rotator.gameObject, new Vector3(0, 0, RotateDirection), 0.2f));
        sequence.append(2f);
        sequence.append(() =>
        {
            onComeBack?.Invoke();
        });
        sequence.append(LeanTween.rotateLocal(rotator.gameObject, new Vector3(0, 0, 0), 0.2f));
        // Reset right away when Rotate is called, not when the sequence ends.
        DropOnDistance = float.MaxValue;
    }

    public override void Awake___UserLogic()
    {
        // The object is networked only when multiplayer is enabled.
        NetworkObject.SetIsNetworked(LocalNetworkManager.GetInstance().MultiplayerEnabled);
    }
}
