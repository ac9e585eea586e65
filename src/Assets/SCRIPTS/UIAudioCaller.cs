/*
 * Forwards four UI sound calls to UIAudio.Instance, so a UIAudio must have run Awake before any of
 * them is used.
 */
using UnityEngine;

public class UIAudioCaller : MonoBehaviour
{
    public void Click()
    {
        UIAudio.Instance.Click();
    }

    public void Highlight()
    {
        UIAudio.Instance.Highlight();
    }

    public void TabletClick()
    {
        UIAudio.Instance.TabletClick();
    }

    public void TabletHighlight()
    {
        UIAudio.Instance.TabletHighlight();
    }
}
