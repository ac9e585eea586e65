/// <summary>When a state machine behaviour acts: as its state is entered or as it is left.</summary>
public enum AnimatorBehaviourState
{
    Enter,
    Exit
}
