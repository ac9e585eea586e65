/*
 * Drives a slide's in-world monitor: a clock updated every game minute, a panel showing a flight
 * code and departure time, and an error blue screen. Show, hide and error requests act only in
 * single player or on the server. The server updates its own display and then mirrors the change
 * to clients through observer RPCs that exclude it. Clients run the same internal method, where
 * IsServer is false, so the mirroring goes no further.
 */
using System;
using FishNet.Managing;
using JalroRen.EvleZa;
using TMPro;
using UnityEngine;
using FishNet.Object;

public class SlideMonitor : NetworkBehaviour
{
    [SerializeField]
    private TextMeshProUGUI timeText;
    [SerializeField]
    private TextMeshProUGUI flightCodeText;
    [SerializeField]
    private TextMeshProUGUI departureTimeText;
    [SerializeField]
    private GameObject blueScreen;
    [SerializeField]
    private GameObject canvasParent;
    public override void Awake()
    {
        // The object takes part in networking only when multiplayer is enabled.
        base.NetworkObject.SetIsNetworked(LocalNetworkManager.GetInstance().MultiplayerEnabled);
    }

    private void Start()
    {
        // Shows the time at once if TimeSystem already has data, instead of waiting for the next
        // minute event.
        if (TimeSystem.TimeData != null)
        {
            UpdateTimeAndDate(TimeSystem.TimeData);
        }
    }

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps a disabled monitor from receiving
        // minute updates.
        TimeSystem.OnTimeMinuteUpdate += UpdateTimeAndDate;
    }
    private void OnDisable()
    {
        TimeSystem.OnTimeMinuteUpdate -= UpdateTimeAndDate;
    }
    private void UpdateTimeAndDate(TimeData timeData)
    {
        var dateTime = timeData.DateTime;
        // The fields are not zero-padded, so minute 5 prints as 5 rather than 05.
        string time = $"{dateTime.Day}.{dateTime.Month}.{dateTime.Year}  {dateTime.Hour}:{dateTime.Minute}";
        timeText.SetText(time);
    }

    public void ShowFlight(string flightCode, string departureTime)
    {
        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
        {
            ShowFlightInternal(flightCode, departureTime);   
        }
    }

    public void HideFlight()
    {
        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
        {
            HideFlightInternal();
        }
    }
    
    public void Error()
    {
        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
        {
            EnableBlueScreen();   
        }
    }

    private void ShowFlightInternal(string flightCode, string departureTime)
    {
        flightCodeText.text = flightCode;
        departureTimeText.text = departureTime;
        
        flightCodeText.gameObject.SetActive(true);
        departureTimeText.gameObject.SetActive(true);

        canvasParent.SetActive(true);

        if (IsServer)
        {
            ObserverRpcShowFlight(flightCode, departureTime);
        }
    }

    [ObserversRpc(ExcludeServer = true)]
    private void ObserverRpcShowFlight(string flightCode, string departureTime)
    {
        ShowFlightInternal(flightCode, departureTime);
    }

    private void HideFlightInternal()
    {
        flightCodeText.gameObject.SetActive(false);
        departureTimeText.gameObject.SetActive(false);
        
        canvasParent.SetActive(false);
        
        if (IsServer)
        {
            ObserverHideFlight();
        }
    }

    [ObserversRpc(ExcludeServer = true)]
    private void ObserverHideFlight()
    {
        HideFlightInternal();
    }

    private void EnableBlueScreen()
    {
        blueScreen.gameObject.SetActive(true);
        
        if (IsServer)
        {
            ObserverRpcEnableBlueScreen();
        }
    }

    [ObserversRpc(ExcludeServer = true)]
    private void ObserverRpcEnableBlueScreen()
    {
        EnableBlueScreen();   
    }
    

    /// <summary>
    /// Clears only the local blue screen; nothing is sent to other peers.
    /// </summary>
    public void FixError()
    {
        blueScreen.gameObject.SetActive(false);
    }
    
    public void SetTimeAndDate(string text)
    {
        // The next minute update replaces this text.
        timeText.SetText(text);
    }
}
