/*
 * Forwards highlight and click sounds to UIAudio.Instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiAudioInstance : MonoBehaviour
{
    public void Highlight()
    {
        UIAudio.Instance.Highlight();
    }

    public void Click()
    {
        UIAudio.Instance.Click();
    }
}
