/*
 * Attached to instances spawned from Addressables so that each one carries the asset GUID it came
 * from.
 */
using UnityEngine;

public class AddresableGuidContainer : MonoBehaviour
{
    public string Value { get; set; }

}
