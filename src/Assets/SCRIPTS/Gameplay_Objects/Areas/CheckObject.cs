/*
 * Marks a GameObject with a box collider as something a CheckArea can detect, carrying its kind,
 * an owner reference, an addable flag and callbacks. CheckArea reads the kind and the box vertices
 * when testing membership, and clears the check action when the object leaves an area.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class CheckObject : MonoBehaviour
{
    [SerializeField]
    private Enums.AreaObject areaObject;
    [SerializeField]
    private MonoBehaviour owner;
    private Delegates.CheckAction action;
    private BoxCollider boxCollider;
    [SerializeField]
    private bool canBeAdded = true;
    private Dictionary<Enums.UIRingActionFolder, Action> actionsLookup = new Dictionary<Enums.UIRingActionFolder, Action>();
    private void Awake()
    {
        boxCollider = GetComponent<BoxCollider>();
    }
    public void SetCanBeAdded(bool canBeAdded)
    {
        this.canBeAdded = canBeAdded;
    }
    public bool IsCanbeAdded()
    {
        return canBeAdded;
    }
    public MonoBehaviour GetOwner()
    {
        return owner;
    }
    public void SetOwner(MonoBehaviour owner)
    {
        this.owner = owner;
    }
    public void AddAction(Enums.UIRingActionFolder uiRingActionFolder, Action action)
    {
        // Dictionary.Add throws ArgumentException if the folder already has an action.
        actionsLookup.Add(uiRingActionFolder, action);
    }
    public void CallAddedAction(Enums.UIRingActionFolder uiRingActionFolder)
    {
        // Throws KeyNotFoundException when no action was added for the folder.
        actionsLookup[uiRingActionFolder]();
    }
    public void SetAction(Delegates.CheckAction action)
    {
        this.action = action;
    }
    public bool CallAction()
    {
        // Returns false when no action is set, which is the state after CheckArea unsubscribes the
        // object.
        if(action != null)
        {
            return action(this);
        }
        return false;
    }
    public void SetAreaObject(Enums.AreaObject areaObject)
    {
        this.areaObject = areaObject;
    }
    public Enums.AreaObject GetAreaObject()
    {
        return areaObject;
    }
    public Vector3[] GetVerticies()
    {
        // The vertices are computed from the BoxCollider cached in Awake.
        return Utility.CalculateVertices(transform, boxCollider);
    }
}
