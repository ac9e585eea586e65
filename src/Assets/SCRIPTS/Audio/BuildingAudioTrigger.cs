/*
 * Switches weather audio between inside and outside when an object on the "Player" layer enters
 * this trigger; the inspector's passage type picks the direction.
 */
using UnityEngine;

public class BuildingAudioTrigger : MonoBehaviour
{
    [SerializeField]
    private PassageType passageType;

    private void OnTriggerEnter(Collider other)
    {
        // NameToLayer returns -1 when no layer has that name, and then no object passes this
        // check.
        if (other.gameObject.layer != LayerMask.NameToLayer("Player"))
        {
            return;
        }

        // In calls SetInnerWeather and Out calls SetOuterWeather; only another value reaches the
        // error log.
        switch (passageType)
        {
            case PassageType.In:
                WeatherAudio.GetInstance().SetInnerWeather();
                break;
            case PassageType.Out:
                WeatherAudio.GetInstance().SetOuterWeather();
                break;
            default:
                Debug.LogError("That kind of passage type is not supported.");
                break;
        }
    }

    private enum PassageType
    {
        In,
        Out,
    }
}
