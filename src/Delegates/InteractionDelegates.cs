namespace Delegates
{
    public delegate void ActionCallback(Character character, Interactable.ForceInteractionData forceInteractionData);
    public delegate bool Condition(Character character);
}
