/*
 * Each frame, copies a pendant giver's capsule poses onto this object's capsules; Execute picks
 * the giver by ID from the parent vehicle and activates this object.
 */
using JalroRen.Vehicles;
using UnityEngine;

public class PendantReceiver : MonoBehaviour
{
    [SerializeField] private int ID;
    [SerializeField] private Transform[] capsules;

    private PendantGiver pendantGiver;
    
    
    public void Execute()
    {
        // Update reads pendantGiver and indexes the giver's capsules with this array's indices, so
        // Execute must run first and the giver needs at least as many capsules.
        pendantGiver = GetComponentInParent<VehicleController>().PendantGivers[ID];
        gameObject.SetActive(true);
    }

    private void Update()
    {
        for (int i = 0; i < capsules.Length; i++)
        {
            capsules[i].localPosition = pendantGiver.Capsules[i].localPosition;
            capsules[i].localRotation = pendantGiver.Capsules[i].localRotation;
        }
    }
}
