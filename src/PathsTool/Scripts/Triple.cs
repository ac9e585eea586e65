/// <summary>
/// Three values held together (Pathfinding's queue: node to check, previous node, connection).
/// </summary>
public class Triple<T1, T2, T3>
{
    public T1 key;
    public T2 value;
    public T3 value2;

    public Triple(T1 key, T2 value, T3 value2)
    {
        this.key = key;
        this.value = value;
        this.value2 = value2;
    }
}
