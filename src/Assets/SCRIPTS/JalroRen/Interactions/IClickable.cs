/*
 * Something that reacts to a single click through Click.
 */
namespace JalroRen.Interactions
{
    public interface IClickable
    {
        public void Click();
    }
}
