/*
 * Works out which road a follow-me vehicle takes out of a crossroad and hands that result to the
 * vehicle as it leaves. A CheckArea limited to FollowMeVehicle owners starts a fresh
 * FollowMeCrossroadPoints when one enters, and runs CheckRoads on each checking pass. When the
 * vehicle leaves, it receives the exit point, with the other roads' points as blocked points, and
 * the per-pass check is cleared.
 */
using static Enums;
using JalroRen.PathsTool;
using System.Collections.Generic;
using UnityEngine;

public class Crossroad : MonoBehaviour
{
    [SerializeField]
    List<Road> roads;
    [SerializeField]
    CheckArea checkArea;


    
   
    [SerializeField]
    bool drawGizmo;

    [Tooltip("Do not change!")]
    [Header("Do not change!")]
    [SerializeField]
    Mesh gizmoMesh;

    FollowMeCrossroadPoints followMePoints;

    private void Awake()
    {
        checkArea.SetAddedAction(VehicleAdded);
        checkArea.SetRemovedAction(VehicleRemoved);
        checkArea.SetAddedCondition(VehicleAddCondition);
        // Checking starts in Awake and this class does not stop it; only the per-pass road check
        // is toggled as vehicles enter and leave.
        checkArea.StartChecking();

        foreach(var item in roads)
        {
            
            if (item.GetPathPoint() == null)
            {
                Debug.LogError("It seems that You haven't assigned path point to at least one road." + 
                    "Update crossroads by opening the desired scene and clicking Crossroads->Update from the top bar menu.");
            }
        }
    }
    void VehicleAdded(CheckObject obj)
    {       
        StartRoadsChecking();       
    }
    void VehicleRemoved(CheckObject obj)
    {
        // The cast holds because VehicleAddCondition admitted only objects whose owner is a
        // FollowMeVehicle.
        PassFollowMePoints((FollowMeVehicle)obj.GetOwner());
        StopRoadsChecking();
    }
    bool VehicleAddCondition(CheckObject obj)
    {
        if((obj.GetOwner() as FollowMeVehicle) == null)
        {
            return false;
        }
        return true;
    }
    void StartRoadsChecking()
    {
        // A new object is created per entry, so a second follow-me vehicle entering replaces the
        // points gathered for the first.
        followMePoints = new FollowMeCrossroadPoints();
        checkArea.SetInvokeOnCheckingArea(CheckRoads);
    }
    void StopRoadsChecking()
    {
        checkArea.SetInvokeOnCheckingArea(null);
    }
    void PassFollowMePoints(FollowMeVehicle followMe)
    {
        // If no exit was seen inside any road box, nothing is passed to the vehicle.
        if (followMePoints.ExitPoint == null)
        {
            Debug.Log("Crossroad: Exit point is null. Crossroad InstanceID: " + gameObject.GetInstanceID().ToString());
            return;
        }
        followMePoints.BlockedPoints.AddRange(GetUnusedRoadPoints());
        followMe.PassFollowMePoints(followMePoints);
    }
    List<Point> GetUnusedRoadPoints()
    {       
        List<Point> unusedPoints = new List<Point>();
        foreach (var item in roads)
        {            
            var point = item.GetPathPoint();
            // For example, roads with points P1, P2 and P3 and exit P2 yield P1 and P3 as blocked
            // points.
            if(point != followMePoints.ExitPoint)
            {
                unusedPoints.Add(point);
            }
        }
        return unusedPoints;
    }
    void CheckRoads()
    {
        foreach (var item in roads)
        {
            // Each road's own scale serves as the box size, halved into half extents, with the
            // crossroad area's layer mask.
            Collider[] colliders = Physics.OverlapBox(item.transform.position, item.transform.lossyScale / 2f, item.transform.rotation, checkArea.GetLayerMask());
            foreach (var collider in colliders)
            {                
                if(collider.TryGetComponent(out CheckObject obj))
                {
                    if(obj.GetOwner()as FollowMeVehicle != null)
                    {
                        Point p = item.GetPathPoint();
                        // Overwritten on every hit, so the exit is the last matching road, in list
                        // order, from the most recent pass that found one.
                        followMePoints.ExitPoint = p;
                        Debug.Log("Crossroad: Exit point set. Exit point InstanceID: " + p.GetInstanceID().ToString());
                    }                  
                }
            }
        }
    }

    private void OnDrawGizmos()
    {
        if(drawGizmo)
        {
            foreach (var item in roads)
            {
                item.DrawGizmos(gizmoMesh);
            }
        }
    }

    /// <summary>
    /// Has ExitPoint and BlockedPoints.
    /// </summary>
    public class FollowMeCrossroadPoints
    {
       public Point ExitPoint { get; set; }
       public List<Point> BlockedPoints { get; set; } = new List<Point>();
    }
}
