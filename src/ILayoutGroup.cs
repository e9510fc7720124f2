/// <summary>
/// Contract for components that can re-lay out their children on demand.
/// </summary>
public interface ILayoutGroup
{
    void Reposition();
}
