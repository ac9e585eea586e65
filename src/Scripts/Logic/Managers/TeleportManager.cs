/*
 * Holds one scene-wide list of teleport points: the first instance to wake claims the static slot,
 * later copies destroy their own GameObject, and callers add to, read or clear the live list.
 */
using System.Collections.Generic;
using UnityEngine;

public class TeleportManager : MonoBehaviour
{
    [SerializeField]
    private List<TeleportPoint> mapViewIcons = new List<TeleportPoint>();
    public static TeleportManager instance;

    public List<TeleportPoint> GetMapViewIcons()
    {
        return mapViewIcons;
    }

    public void AddMapViewIcon(TeleportPoint mapViewIcon)
    {
        mapViewIcons.Add(mapViewIcon);
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }        
    }

    public void ClearData()
    {
        mapViewIcons.Clear();
    }
}
