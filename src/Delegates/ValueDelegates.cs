namespace Delegates
{
    public delegate void ValueChanged(int value);
}
