/*
 * Detects when the plane parked at a given ParkingSpot has been pushed back into a checked area,
 * is pointing roughly along the area's forward direction and has come to rest, then reports
 * PushbackEnteredArea to the scenario system. Init must run first: it wires the three CheckArea
 * callbacks and records the owner they all rely on. Start and Stop switch checking and the visual
 * marker together. Entering starts a settle timer as a coroutine on the owner, and leaving cancels
 * it.
 */
using JalroRen.Airport;
using JalroRen.PathsTool;
using JalroRen.Scenarios;
using System.Collections;
using UnityEngine;

/// <summary>
/// Area used to detect when plane entered pushback
/// </summary>
[System.Serializable]
public class PushbackArea
{
    [SerializeField] CheckArea area;
    [SerializeField] GameObject visualArea;

    [Tooltip("plane will start moving from pushbackPoint on parkingSpot and his secodn point will be this point")]
    [SerializeField] Point secondPushbackPoint;

    [Tooltip("plane will be pushed to this point")]
    [SerializeField] Point automaticPushbackPoint;

    ParkingSpot owner;

    Coroutine coroutine;

    public Point GetSecondPushbackPoint() { return secondPushbackPoint; }

    public Point GetAutomaticPushbackPoint() { return automaticPushbackPoint; }

    public void Init(ParkingSpot parkingSpot)
    {
        area.SetAddedAction(PushbackAreaAdded);
        area.SetAddedCondition(PushbackAreaCondition);
        area.SetRemovedAction(PushbackAreaRemoved);

        owner = parkingSpot;
    }

    public void StartPushbackArea()
    {
        area.StartChecking();
        visualArea.SetActive(true);
    }

    public void StopPushbackArea()
    {
        area.StopChecking();
        visualArea.SetActive(false);
    }

    void PushbackAreaAdded(CheckObject obj)
    {
        // The coroutine == null check keeps a second entry from starting a parallel timer.
        if((obj.GetOwner() as Plane).Equals(owner.GetPlane()) == true && coroutine == null)
            coroutine = owner.StartCoroutine(PushbackStopping());
    }

    void PushbackAreaRemoved(CheckObject obj)
    {
        // Any removal cancels a running timer, so the plane must stay in the area for the whole
        // settle period.
        if(coroutine != null)
        {
            owner.StopCoroutine(coroutine);
            coroutine = null;
        }
    }

    IEnumerator PushbackStopping()
    {
        float deltaTime = 0.0f;

        // The timer resets on every frame with no towbar or a moving towbar, so the event needs an
        // unbroken still run above 2 s. At 60 fps that is 121 frames (121 × 1/60 ≈ 2.017).
        while( deltaTime <= 2f )
        {
            if (owner.GetPlane().GetConnectedTowbar() == null || owner.GetPlane().GetConnectedTowbar().VehicleIsMoving() == true)
                deltaTime = 0.0f;

            deltaTime += Time.deltaTime;

            yield return null;
        }

        ScenarioSystem.GetInstance().SendEvent(owner.GetPlane(), Enums.OperationStage.PushbackEnteredArea);
    }

    bool PushbackAreaCondition(CheckObject obj)
    {
        Debug.Log(Vector3.Dot(area.transform.forward, owner.GetPlane().GetMoving().forward));

        // For unit-length forwards, a dot product above 0.6 means the headings are less than about
        // 53 degrees apart. Entry also needs no towbar, or a towbar that is not moving.
        if (Vector3.Dot(area.transform.forward, owner.GetPlane().GetMoving().forward) > 0.6f && (owner.GetPlane().GetConnectedTowbar() == null || owner.GetPlane().GetConnectedTowbar().VehicleIsMoving() == false))
            return true;

        return false;
    }

    public Vector3 GetAreaPos() { return area.transform.position; }
}
