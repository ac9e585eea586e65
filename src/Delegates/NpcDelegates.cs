namespace Delegates
{
    public delegate void NpcAction(NPCCharacter npc);
    public delegate void NPCTaskCompleted(Enums.PushbackState state);
}
