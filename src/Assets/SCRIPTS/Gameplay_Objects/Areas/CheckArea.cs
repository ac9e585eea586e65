/*
 * Detects which CheckObject components lie inside a rotated box and, optionally, inside a polygon
 * traced by child transforms, and keeps a subscribed list in step with them. Owners register
 * callbacks through the setters. StartChecking then runs a coroutine that, each frame, overlaps
 * the box, subscribes new allowed objects that pass the polygon test and the added condition, and
 * unsubscribes subscribed objects no longer found. Subscribing and unsubscribing fire the added,
 * removed and all-removed callbacks, and the per-frame hook runs after each pass. The buffor list
 * is shared scratch space for ClearAll and the coroutine, so the subscribed list is not changed
 * while it is being enumerated.
 */
using static Enums;
using FMODUnity;
using FishNet;
using JalroRen.UI;
using NWH.VehiclePhysics2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Script attached to GameObject to check if vehicle is over it.
/// </summary>
public class CheckArea : MonoBehaviour
{
    [SerializeField]
    private LayerMask layerMask = 1 << 25;
    [SerializeField]
    private List<AreaObject> allowedObjects;
    [SerializeField]
    private Vector3 colliderSize;
    [SerializeField]
    private bool showGizmo = false;
    [SerializeField]
    private Color boxColorGizmo = Color.white;
    [SerializeField]
    private Transform pointsChild;
    [SerializeField]
    private Color pointsColorGizmo = Color.magenta;
    [SerializeField]
    private bool isMovingArea = false;
    [SerializeField]
    private bool checkAllPointsInPolygon = false;

    /// <summary>
    /// 2D polygon vertices taken from the children of pointsChild, in child order. It stays null
    /// when pointsChild is unset, and with fewer than three entries the box overlap alone decides
    /// membership.
    /// </summary>
    private Vector2[] points;
    List<CheckObject> subscribed = new List<CheckObject>();
    private Coroutine activeCoroutine;
    /// <summary>
    /// Callbacks set by owners; each is null-checked before use, so an unset one is simply skipped.
    /// </summary>
    private Delegates.AreaAction addedAction;
    private Delegates.AreaAction removedAction;
    private Delegates.CheckAction addedCondition;
    private Action allRemovedAction;
    private Action action;
    private Action invokeOnCheckingArea;
    /// <summary>
    /// Scratch copy of subscribed. Objects still found in the area are removed from it during a
    /// pass, and whatever remains is unsubscribed.
    /// </summary>
    private List<CheckObject> buffor = new List<CheckObject>();
    /// <summary>
    /// When true, the polygon is bypassed and the box overlap alone decides membership.
    /// </summary>
    bool forceWholeAreaChecking = false;
    public LayerMask GetLayerMask() { return layerMask; }  
    public void SetAddedAction(Delegates.AreaAction addedAction)
    {
        this.addedAction = addedAction;
    }
    public void SetRemovedAction(Delegates.AreaAction removedAction)
    {
        this.removedAction = removedAction;
    }
    public void SetAllRemovedAction(Action allRemovedAction)
    {
        this.allRemovedAction = allRemovedAction;
    }
    public void SetAction(Action action)
    {
        this.action = action;
    }
    public void SetInvokeOnCheckingArea(Action action)
    {
        this.invokeOnCheckingArea = action;
    }
    public void SetForceWholeAreaChecking(bool value)
    {
        this.forceWholeAreaChecking = value;
    }
    public void SetAddedCondition(Delegates.CheckAction addedCondition)
    {
        this.addedCondition = addedCondition;
    }
    public void CallAction()
    {
        action?.Invoke();
    }
    /// <summary>
    /// Returns the internal list itself, so changes made by callers alter the area's membership
    /// directly.
    /// </summary>
    public List<CheckObject> GetSubscribedObject()
    {
        return this.subscribed;
    }
    public Vector3 GetColliderSize()
    {
        return colliderSize;
    }
    public bool IsAllowed(AreaObject areaObject)
    {
        return allowedObjects.Contains(areaObject);
    }
    public void RemoveAllowed(AreaObject areaObject)
    {
        allowedObjects.Remove(areaObject);
    }
    public void AddAllowed(AreaObject areaObject)
    {
        allowedObjects.Add(areaObject);
    }
    public List<AreaObject> GetAllowedList()
    {
        return allowedObjects; 
    }
    private void Awake()
    {
        GeneratePoints();
    }
    public void ClearAll()
    {
        // Copies first because UnSubscribeObject removes from subscribed, and removing from a list
        // inside a foreach over it would throw InvalidOperationException.
        buffor.Clear();
        foreach (var item in subscribed)
        {
            buffor.Add(item);
        }
        foreach (var item in buffor)
        {
            UnSubscribeObject(item);
        }
    }
    [ContextMenu("Start Checking")]
    public void StartChecking()
    {
        // Prevents a second concurrent coroutine; repeated calls while checking is running do
        // nothing.
        if(activeCoroutine == null)
        {
            activeCoroutine = StartCoroutine(CheckingArea());

        }
    }
    [ContextMenu("StopChecking")]
    public void StopChecking()
    {
        if (activeCoroutine != null)
        {
            StopCoroutine(activeCoroutine);
            activeCoroutine = null;
            // Also clears the per-frame hook, so after a restart the owner has to set it again
            // with SetInvokeOnCheckingArea.
            invokeOnCheckingArea = null;
        }
    }

    public void SubscribeObject(CheckObject restrictedCollider)
    {
        Debug.Log("Subscribed " + gameObject.name);
        // There is no duplicate check here; the coroutine only calls this for objects not yet in
        // the list.
        subscribed.Add(restrictedCollider);
        addedAction?.Invoke(restrictedCollider);
    }
    public void UnSubscribeObject(CheckObject checkObject)
    {
        Debug.Log("Removed " + gameObject.name);
        subscribed.Remove(checkObject);
        removedAction?.Invoke(checkObject);
        // We remove action so the obj can't be pointed anymore and then given action.
        // Play sound works same way as given to obj action can be from the level function.       
        checkObject.SetAction(null);
        // Fires after every removal that leaves the list empty, including a call for an object
        // that was not subscribed while the list was already empty.
        if(subscribed.Count == 0)
        {
            allRemovedAction?.Invoke();
        }
    }
    /// <summary>
    /// Check is given area is in list of allowed areas.
    /// </summary>
    /// <param name="area">Area to check.</param>
    /// <returns>boolean true if it is allowed, false if not.</returns>
    public bool CheckIfAllowed(AreaObject area)
    {
        foreach (var item in allowedObjects)
        {
            if(item == area)
            {
                return true; 
            }
        }
        return false;
    }

    /// <summary>
    /// Returns allowed, addable, not-yet-subscribed objects whose box overlaps the area (and, when
    /// a polygon is in use, with at least one vertex inside it). Nothing is subscribed and
    /// addedCondition is not consulted.
    /// </summary>
    public List<CheckObject> ScanForColliders()
    {
        // The scaled size is halved because Physics.OverlapBox expects half extents.
        Collider[] colliders = Physics.OverlapBox(transform.position, Utility.Vector3MultVector3Abs(colliderSize, transform.lossyScale) / 2f, transform.rotation, layerMask);
        List<CheckObject> checkObjects = new List<CheckObject>();
        foreach (Collider collider in colliders)
        {
            CheckObject checkObject = collider.GetComponent<CheckObject>();
            
            if (checkObject != null && CheckIfAllowed(checkObject.GetAreaObject()) && !subscribed.Contains(checkObject) && checkObject.IsCanbeAdded())
            {
                // The polygon applies only when it is not forced off and there are at least three
                // points, enough to enclose an area.
                if (!forceWholeAreaChecking && points != null && points.Length > 2)
                {
                    if (PointInPolygon(checkObject))
                    {
                        checkObjects.Add(checkObject);
                    }
                }
                else
                {
                    checkObjects.Add(checkObject);
                }
            }
        }
        return checkObjects;
    }

    IEnumerator CheckingArea()
    {
        // Runs once per frame until StopChecking. Each pass starts from a copy of subscribed so
        // that objects that have left can be found by elimination.
        while (true)
        {
            if (isMovingArea)
            {
                GeneratePoints();
            }
            // For example, with A and B subscribed and the overlap finding A inside the polygon
            // plus a new allowed C: A is taken out of buffor, C is subscribed, and B is left in
            // buffor and unsubscribed at the end.
            buffor.Clear();
            foreach (var item in subscribed)
            {
                buffor.Add(item);
            }

            foreach (Collider collider in Physics.OverlapBox(transform.position, Utility.Vector3MultVector3Abs(colliderSize, transform.lossyScale) / 2f, transform.rotation, layerMask))
            {
                
                CheckObject checkObject = collider.GetComponent<CheckObject>();
                

                if (checkObject != null && CheckIfAllowed(checkObject.GetAreaObject()))
                {                   
                    // A new object must be addable and pass the shape test before AddObject
                    // applies addedCondition. An already subscribed object is kept by the shape
                    // test alone, without rechecking IsCanbeAdded or addedCondition.
                    if (!subscribed.Contains(checkObject))
                    {

                        if(checkObject.IsCanbeAdded())
                        {
                            if (!forceWholeAreaChecking && points != null && points.Length > 2)
                            {
                                if (!checkAllPointsInPolygon)
                                {
                                    if (PointInPolygon(checkObject))
                                    {
                                        AddObject(checkObject);
                                    }
                                }
                                else
                                {
                                    if (AllPointsInPolygon(checkObject))
                                    {
                                        AddObject(checkObject);
                                    }
                                }
                            }
                            else
                            {
                                AddObject(checkObject);

                            }
                        }

                        
                    }
                    else
                    {
                        // A subscribed object whose vertices fail the polygon test stays in
                        // buffor, so it leaves the area even though its box still overlaps.
                        if (!forceWholeAreaChecking && points != null && points.Length > 2)
                        {
                                if (!checkAllPointsInPolygon)
                                {
                                    if (PointInPolygon(checkObject))
                                    {
                                        buffor.Remove(checkObject);
                                    }
                                }
                                else
                                {
                                    if (AllPointsInPolygon(checkObject))
                                    {
                                        buffor.Remove(checkObject);
                                    }
                                }
                                
                        }
                        else
                        {
                            buffor.Remove(checkObject);

                        }
                    }
                }                             
            }
            // Objects subscribed during this pass were never in buffor, so they are not removed in
            // the same pass.
            foreach (var item in buffor)
            {
                UnSubscribeObject(item);
            }

            // Runs after all membership changes of the pass, so the hook sees the updated
            // subscribed list.
            invokeOnCheckingArea?.Invoke();
            yield return null;
        }              
    }

    /// <summary>
    /// Check if checkObject should be added. Checks if condition are met.
    /// </summary>
    /// <param name="checkObject">Object to check if it should be added.</param>
    private void AddObject(CheckObject checkObject)
    {
        if(CheckCondition(checkObject))
        {
            SubscribeObject(checkObject);
        }        
    }
    /// <summary>
    /// Check if checkObject should be added based on condition.
    /// </summary>
    /// <param name="checkObject">Object to check if it should be added.</param>
    /// <returns>True if should be added false if not.</returns>
    private bool CheckCondition(CheckObject checkObject)
    {
        // With no condition set, every object that reaches this point is accepted.
        if (addedCondition == null)
        {
            return true;
        }
        else
        {
            return addedCondition.Invoke(checkObject);
        }
    }

    /// <summary>
    /// Returns true as soon as any vertex of the object's box, flattened to 2D, lies inside the
    /// polygon; an object with no vertices yields false.
    /// </summary>
    private bool PointInPolygon(CheckObject checkObj)
    {
        foreach(var item in checkObj.GetVerticies())
        {
            if(JalroRen.MathSpace.Math.IsPointInPolygon(points, JalroRen.MathSpace.Math.VecThreeToVecTwo(item)))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Requires every vertex to be inside; the first vertex outside returns false, and an empty
    /// vertex array counts as inside.
    /// </summary>
    private bool AllPointsInPolygon(CheckObject checkObj)
    {
        foreach (var item in checkObj.GetVerticies())
        {
            if (!JalroRen.MathSpace.Math.IsPointInPolygon(points, JalroRen.MathSpace.Math.VecThreeToVecTwo(item)))
            {
                return false;
            }
        }
        return true;
    }
    public bool HasSubscribedObject()
    {
        if(subscribed.Count != 0)
        {
            return true;
        }
        return false;
    }
    [ContextMenu("ReGenerate Points")]
    void GeneratePoints()
    {
        // Without pointsChild, points is left unchanged.
        if (pointsChild != null)
        {
            points = new Vector2[pointsChild.childCount];
            for (int i = 0; i < pointsChild.childCount; i++)
            {
                // World positions are captured here, so if the area moves without isMovingArea,
                // the polygon stays where it was at the last rebuild.
                points[i] = JalroRen.MathSpace.Math.VecThreeToVecTwo(pointsChild.GetChild(i).position);
            }
        }
    }
}
