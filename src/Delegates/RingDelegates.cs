using JalroRen.UI;

namespace Delegates
{
    public delegate void RingAction(Ring ring);
    public delegate bool RingCondition();
}
