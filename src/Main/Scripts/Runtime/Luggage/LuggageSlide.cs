/*
 * Watches a luggage start area for bags of one plane and reports their arrival and removal to the
 * scenario system. StartLuggageCheck stores the plane code and starts the CheckArea. The area
 * admits only LuggageBag owners whose plane code matches, and its callbacks send added or removed
 * events tagged with that code. StopLuggageCheck stops checking and clears the code. It also holds
 * a drop-distance range that Initialize sets.
 */
using JalroRen.Scenarios;
using UnityEngine;

public class LuggageSlide : MonoBehaviour
{
    [SerializeField] private float minDistance;
    [SerializeField] private float maxDistance;

    [field: SerializeField] public string SlideCode { get; private set; }
    [field:SerializeField] public bool Right { get; private set; }
    [field:SerializeField] public SlideMonitor[] Monitors { get; private set; }

    [SerializeField] private CheckArea luggageCheck;
    
    private string currentPlaneCode;

    /// <summary>
    /// The callbacks are wired in Awake, so they are in place before any StartLuggageCheck call.
    /// </summary>
    private void Awake()
    {
        luggageCheck.SetAddedAction(LuggageAdded);
        luggageCheck.SetRemovedAction(LuggageRemoved);
        luggageCheck.SetAddedCondition(LuggageCondition);
    }

    public void Initialize(float minDistance, float maxDistance)
    {
        this.minDistance = minDistance;
        this.maxDistance = maxDistance;
    }

    public void Deinitialize()
    {
        minDistance = 0;
        maxDistance = 0;
    }
    
    /// <summary>
    /// Float Random.Range includes both ends; after Deinitialize it returns 0.
    /// </summary>
    public float GetDropDistance()
    {
        return Random.Range(minDistance, maxDistance);
    }

    public void StartLuggageCheck(string planeCode)
    {
        currentPlaneCode = planeCode;
        luggageCheck.StartChecking();
    }

    public void StopLuggageCheck()
    {
        luggageCheck.StopChecking();
        // The code is cleared after checking stops, so no event is sent with an empty code from
        // this call.
        currentPlaneCode = "";
    }

    private void LuggageAdded(CheckObject checkObject)
    {
        ScenarioSystem.GetInstance().SendEvent(currentPlaneCode, Enums.OperationStage.Luggage_BagAddedToStartingPlace);
    }
    
    private void LuggageRemoved(CheckObject checkObject)
    {
        ScenarioSystem.GetInstance().SendEvent(currentPlaneCode, Enums.OperationStage.Luggage_BagRemovedFromStartingPlace);
    }

    private bool LuggageCondition(CheckObject checkObject)
    {
        LuggageBag luggageBag = checkObject.GetOwner() as LuggageBag;
        // Objects that are not a LuggageBag are never admitted.
        if (luggageBag == null)
        {
            return false;
        }

        if (luggageBag.GetPlaneCode() != currentPlaneCode)
        {
            return false;
        }

        return true;
    }
}
