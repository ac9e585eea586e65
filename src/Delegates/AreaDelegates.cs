namespace Delegates
{
    public delegate void AreaAction(CheckObject checkObject);
    public delegate bool CheckAction(CheckObject checkObject);
}
