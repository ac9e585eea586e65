/*
 * Base for places with a bus stopping area. Its CheckArea accepts a shuttle bus only when the bus
 * is stopped with its doors open. Starting and stopping the area is reference counted so several
 * users can share it.
 */
using FishNet;
using UnityEngine;
public abstract class DestinationPlace : MonoBehaviour
{
    [SerializeField]
    protected CheckArea busArea;
    [SerializeField]
    protected GameObject busVisualArea;
    int busAreaStarted = 0;
    protected virtual void Awake()
    {
        // Derived classes that override Awake must call base.Awake for the bus condition to be
        // installed.
        if(busArea!=null)
        {
            busArea.SetAddedCondition(BusAreaAddedCondition);           
        }
    }

    public void EnableBusVisualArea(bool enable)
    {
        if(busVisualArea != null)
        {
            busVisualArea.SetActive(enable);

        }
        else
        {
            Debug.LogError("You need to add busVisualArea to " + gameObject.name);
        }
    }

    public void StartBusArea()
    {
        if (busArea != null)
        {
            // Only the first start shows the visual area and begins checking. For example, Start,
            // Start, Stop leaves the count at 1, and checking continues until a second Stop. Calls
            // must be paired, because an unmatched Stop drops the count below zero.
            if(busAreaStarted == 0)
            {
                EnableBusVisualArea(true);                
                busArea.StartChecking();                
            }
            busAreaStarted++;
        }
    }
    public void ClearArea()
    {
        busArea.ClearAll();
    }
    public void RemoveBusFromArea(CheckObject obj)
    {
        busArea.UnSubscribeObject(obj);
    }
    public void StopBusArea()
    {
        if (busArea != null)
        {
            busAreaStarted--;
            if(busAreaStarted == 0)
            {
                EnableBusVisualArea(false);
                busArea.StopChecking();
            }            
        }
    }
    bool BusAreaAddedCondition(CheckObject obj)
    {
        var shuttleBus = obj.GetOwner() as ShuttleBus;
        if(shuttleBus == null || shuttleBus.IsMoving())
        {
            return false;
        }
        if(shuttleBus.HasOpenedDoors())
        {
            // In multiplayer only the server admits the bus, so clients never subscribe it
            // locally.
            if(LocalNetworkManager.GetInstance().MultiplayerEnabled == false ||
                (LocalNetworkManager.GetInstance().MultiplayerEnabled == true && InstanceFinder.IsServer == true))
            {
                return true;
            }            
        }
        // This runs on every checking pass while the bus waits unsubscribed in the area, so the
        // popup is requested each frame, and in multiplayer it is shown only to the bus owner.
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled == false || 
            (LocalNetworkManager.GetInstance().MultiplayerEnabled == true && shuttleBus.IsOwner == true))
        {
            JalroRen.UI.InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.OPEN_COBUS_DOORS.ToString(), 2f, this);
        }       
        return false;
    }
}
