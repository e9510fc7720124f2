/// <summary>
/// Holds one numeric time value read from a reply, as a double.
/// </summary>
public class GetCurrentTimeLoad
{
    public double now;
}
