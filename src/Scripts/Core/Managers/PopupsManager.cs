/*
 * Creates popup UI from PopupData and tracks which popups are open. The data's PopupType picks the
 * prefab and the parent panel. Tracked popups go into activePopups and their data into usedDatas;
 * TryAddPopup checks usedDatas so the same data is not shown twice while open, and DeregisterPopup
 * frees both entries. Broadcasts from the first AddPopup, and overviews, open untracked, and
 * AddOverview keeps a single overview by closing the previous one.
 */
using JalroRen.Tutorials;
using JalroRen.UI;
using System.Collections.Generic;
using UnityEngine;

public class PopupsManager : MonoBehaviour
{
    [Header("UI Elements: ")]
    [SerializeField] private RectTransform leftPanel;
    [SerializeField] private RectTransform centerPanel;
    [SerializeField] private RectTransform rightPanel;
    [SerializeField] private RectTransform captionsPanel;

    [Header("Additional: ")]
    [SerializeField] private AnimationClip broadcastAnimation;

    [SerializeField] private Hint HintPrefab;
    [SerializeField] private Notification NotificationPrefab;
    [SerializeField] private Broadcast BroadcastPrefab;
    [SerializeField] private Overview OverviewPrefab;
    [SerializeField] private Page PagePrefab;

    /// <summary>
    /// Open popups that RemovePopups and RemoveFirstActivePopup close, oldest first.
    /// </summary>
    private List<Popup> activePopups = new();
    /// <summary>
    /// Data of the popups currently tracked; entries leave this list through DeregisterPopup.
    /// </summary>
    private List<PopupData> usedDatas = new();

    private static PopupsManager instance;
    private Overview activeOverview;

    public static PopupsManager GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        instance = this;
    }

    public void AddPopup(PopupData data)
    {
        Popup popup = null;
        switch (data.PopupType)
        {
            case Enums.PopupType.Hint:
                popup = Instantiate(HintPrefab, rightPanel);
                break;
            case Enums.PopupType.Notification:
                popup = Instantiate(NotificationPrefab, centerPanel);
                break;
            case Enums.PopupType.Broadcast:
                // Broadcasts here go to the captions panel with no animation and are neither
                // tracked nor recorded in usedDatas.
                Broadcast b_popup = Instantiate(BroadcastPrefab, captionsPanel);
                b_popup.Initialize(data, null);
                b_popup.Open();
                return;
            case Enums.PopupType.Overview:
                Overview o_popup = Instantiate(OverviewPrefab, centerPanel);
                o_popup.Initialize(data, null);
                o_popup.Open();
                return;
            case Enums.PopupType.Page:
                popup = Instantiate(PagePrefab, leftPanel);
                break;
            default:
                Debug.LogWarning("No popup type was set for incoming popup.");
                return;
        }

        activePopups.Add(popup);
        // The Contains check prevents a duplicate entry, since AddPopup can be called directly
        // without TryAddPopup's check.
        if (!usedDatas.Contains(data))
        {
            usedDatas.Add(data);
        }

        popup.Initialize(data, null);
        popup.Open();
    }

    public void AddOverview(string headerTag, string descriptionTag)
    {
        // Closes any current overview first, so only the newest one stays referenced.
        RemoveOverview();
        Overview o_popup = Instantiate(OverviewPrefab, centerPanel);
        o_popup.Open(headerTag, descriptionTag);
        activeOverview = o_popup;
    }

    public void RemoveOverview()
    {
        if (activeOverview != null)
        {
            activeOverview.Close();
        }
        activeOverview = null;
    }

    public bool TryAddPopup(PopupData data)
    {
        if (data == null)
        {
            return false;
        }

        // This overload also refuses while the UI is inactive; the out overload below skips that
        // check.
        if (!UIManager.Instance.uiActive)
        {
            return false;
        }

        if (usedDatas.Contains(data))
        {
            return false;
        }

        AddPopup(data);
        return true;
    }

    public bool TryAddPopup(PopupData data, out Popup popup)
    {
        popup = null;
        if (data == null)
        {
            return false;
        }

        if (usedDatas.Contains(data))
        {
            return false;
        }

        AddPopup(data, out popup);
        // Returns false for an unhandled type, where popup stays null.
        return popup != null;
    }

    public void AddPopup(PopupData data, out Popup popup, DataOverrides overrides = null)
    {
        popup = null;
        switch (data.PopupType)
        {
            case Enums.PopupType.Hint:
                popup = Instantiate(HintPrefab, rightPanel);
                break;
            case Enums.PopupType.Notification:
                popup = Instantiate(NotificationPrefab, centerPanel);
                break;
            case Enums.PopupType.Broadcast:
                // Unlike the first AddPopup, broadcasts here go to the right panel with
                // broadcastAnimation and are returned, but they are still not tracked; Overview
                // has no case here and falls through to the warning.
                Broadcast b_popup = Instantiate(BroadcastPrefab, rightPanel);
                b_popup.Initialize(data, broadcastAnimation);
                b_popup.Open();
                popup = b_popup;
                return;
            case Enums.PopupType.Page:
                popup = Instantiate(PagePrefab, leftPanel);
                break;
            default:
                Debug.LogWarning("No popup type was set for incoming popup.");
                return;
        }

        activePopups.Add(popup);
        if (!usedDatas.Contains(data))
        {
            usedDatas.Add(data);
        }

        popup.Initialize(data, overrides);
        popup.Open();
    }

    public void DeregisterPopup(Popup popup)
    {
        // Removes only the first matching entry from each list.
        activePopups.Remove(popup);
        if (usedDatas.Contains(popup.Data))
        {
            usedDatas.Remove(popup.Data);
        }
    }

    public void RemovePopup(Popup popup)
    {
        DeregisterPopup(popup);
        popup.Close();
    }

    /// <summary>
    /// Needs at least one active popup, because an empty list has no index 0.
    /// </summary>
    public void RemoveFirstActivePopup()
    {
        RemovePopup(activePopups[0]);
    }

    public void RemovePopups()
    {
        // Each RemovePopup takes the popup out of activePopups through DeregisterPopup, and that
        // is what lets this loop end.
        while (activePopups.Count > 0)
        {
            RemovePopup(activePopups[0]);
        }
    }
}
