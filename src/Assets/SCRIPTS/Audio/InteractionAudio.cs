/*
 * Plays the sounds of pickups, finished walkaround items, named one-shots and impacts at world
 * positions. The first three play only on the machine that calls them. Impacts go through the
 * server, which any client may call without owning the object. The server drops hits slower than
 * minHitVelocity and tells every observer to play the matching event, with the speed as its
 * "Impact" parameter.
 */
using FishNet.Object;
using UnityEngine;

/// <summary>The sounds of the player's interactions and of things hitting the ground, heard by every player.</summary>
public class InteractionAudio : NetworkBehaviour
{
    /// <summary>
    /// Each Awake overwrites it, so the last instance to wake is the one used.
    /// </summary>
    public static InteractionAudio Instance;

    [SerializeField] private FmodEvent pickUpEvent;
    [SerializeField] private FmodEvent walkaroundItemCompleteEvent;
    [SerializeField] private FmodEvent suitcaseHitEvent;
    [SerializeField] private FmodEvent suitcaseItemHitEvent;
    [SerializeField] private FmodEvent bollardHitEvent;
    [SerializeField] private Pair<string, FmodEvent>[] oneShootAudios = new Pair<string, FmodEvent>[0];
    [SerializeField] private float minHitVelocity = 0.5f;

    private void Awake()
    {
        Instance = this;
    }

    public void PickUp(Vector3 position)
    {
        pickUpEvent?.PlayOneShoot(position);
    }

    public void PlayWalkaroundItemCompleate(Vector3 position)
    {
        walkaroundItemCompleteEvent?.PlayOneShoot(position);
    }

    /// <summary>Plays the one-shot registered under the name (the name of the object marking where it sounds).</summary>
    public void PlayOneShootAudio(string audioName, Vector3 position)
    {
        // The first matching key wins; an unknown name plays nothing.
        foreach (Pair<string, FmodEvent> audio in oneShootAudios)
        {
            if (audio.key == audioName)
            {
                audio.value.PlayOneShoot(position);
                return;
            }
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void SuitcaseHitServerRpc(Vector3 position, float velocity, string surfaceTag)
    {
        if (velocity >= minHitVelocity)
            ObserverRpcPlayHit(0, position, velocity);
    }

    [ServerRpc(RequireOwnership = false)]
    public void SuitcaseItemHitServerRpc(Vector3 position, float sqrVelocity, string surfaceTag)
    {
        // Squared speed is tested against the squared limit. With minHitVelocity 0.5, a
        // sqrVelocity of 0.3 passes (≥ 0.25) and is sent as √0.3 ≈ 0.55.
        if (sqrVelocity >= minHitVelocity * minHitVelocity)
            ObserverRpcPlayHit(1, position, Mathf.Sqrt(sqrVelocity));
    }

    [ServerRpc(RequireOwnership = false)]
    public void BollardHitServerRpc(Vector3 position, float sqrVelocity, string surfaceTag)
    {
        if (sqrVelocity >= minHitVelocity * minHitVelocity)
            ObserverRpcPlayHit(2, position, Mathf.Sqrt(sqrVelocity));
    }

    [ObserversRpc]
    private void ObserverRpcPlayHit(int hitObject, Vector3 position, float velocity)
    {
        // 0 is the suitcase, 1 a suitcase item, and any other number the bollard.
        FmodEvent hitEvent = hitObject == 0 ? suitcaseHitEvent : hitObject == 1 ? suitcaseItemHitEvent : bollardHitEvent;
        hitEvent?.PlayOneShotWithParameters(position, new (string, float)[] { ("Impact", velocity) });
    }
}
