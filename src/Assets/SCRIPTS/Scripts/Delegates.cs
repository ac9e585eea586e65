/*
 * Declares the callback signatures for checks, NPC and ring actions, UI buttons, barriers, tasks,
 * map buttons and skin editor buttons, so handlers and the code that raises them share one shape.
 * The class holds nothing but these types.
 */
using UnityEngine.EventSystems;
using JalroRen.UI;

public class Delegates
{
	/// <summary>
	/// CheckAction, RingCondition and Condition return bool and act as predicates. The other
	/// delegates return void.
	/// </summary>
	public delegate bool CheckAction(CheckObject obj);
	public delegate void ValueChanged(int value);
	public delegate void NpcAction(NPCCharacter  npc);
    public delegate void RingAction(Ring ring);
    public delegate bool RingCondition();
    public delegate void AreaAction(CheckObject obj);
	public delegate void ButtonEvent(PointerEventData eventData);
    public delegate void ActionCallback(Character character, Interactable.ForceInteractionData forceInteractionData);
    public delegate void BarrierAction(Enums.Direction direction);
    public delegate void NPCTaskCompleted(Enums.PushbackState state);
    public delegate void MapButtonAction (MapButton mapButton);
    public delegate bool Condition (Character character);
    public delegate void SkinEditorButtonAction (SkinEditorButton skinEditorButton);
    public delegate void SkinEditorToggleClick (SkinEditorButton skinEditorButton, bool value);
}
