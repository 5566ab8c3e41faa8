/// <summary>
/// Holds two values, x and y, set only by the internal constructor.
/// </summary>
public class Pair<T1, T2>
{
    public T1 x { get; private set; }
    public T2 y { get; private set; }

    internal Pair(T1 x, T2 y) {
        this.x = x;
        this.y = y;
    }
}
