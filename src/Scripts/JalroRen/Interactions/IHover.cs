namespace JalroRen.Interactions
{
    public interface IHover
    {
        public void Over();
        public void Exit();
    }
}
