/*
 * Gives NPC characters an audio area while they are inside a check area and removes it when they
 * leave. Start and stop calls are counted, so the check area runs only while at least one caller
 * still wants it.
 */
using UnityEngine;

public class PassengerAudioArea : MonoBehaviour
{
    [SerializeField] private Enums.AudioAreas audioArea;
    [SerializeField] private CheckArea checkArea;
    private int startedCount = 0;

    private void Awake() {
        checkArea.SetAddedAction(CheckAreaAdded);
        checkArea.SetRemovedAction(CheckAreaRemoved);
    }
    public void StartChecking() {
        if (startedCount == 0) {
            checkArea.StartChecking();
        }
        startedCount++;
    }
    public void StopChecking() {
        startedCount--;
        if (startedCount <= 0) {
            checkArea.StopChecking();
        }
    }

    private void CheckAreaAdded(CheckObject checkObject) {
        (checkObject.GetOwner() as NPCCharacter).SetAudioArea(audioArea);
    }

    private void CheckAreaRemoved(CheckObject checkObject) {
        (checkObject.GetOwner() as NPCCharacter).RemoveAudioArea(audioArea);
    }
}
