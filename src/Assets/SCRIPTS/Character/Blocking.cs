// The reasons the player's camera look is held still (several can hold at once): a ring menu is open (LockLook),
// the player sits at a vehicle's controls (ConstantPosition), a held object is being turned (Modifier).
namespace JalroRen
{
    public enum Blocking
    {
        LockLook,
        ConstantPosition,
        Modifier
    }
}
