/// <summary>Receives the animation events that an AnimationSender passes on.</summary>
public interface IAnimationReceiver
{
    public void ReceiveAnimationEvent(Enums.AnimationEvent eventName);
}
