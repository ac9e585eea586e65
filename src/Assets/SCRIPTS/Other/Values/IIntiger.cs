/// <summary>
/// Something that yields an int through GeInt.
/// </summary>
public interface IIntiger
{
    public int GeInt();
}
