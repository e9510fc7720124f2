/// <summary>
/// Tells a destroyed object apart from a missing one: Unity's own check treats both as null.
/// </summary>
public static class UnityObjectExtensions
{
    public static bool IsDestroyed(this UnityEngine.Object target)
    {
        return !ReferenceEquals(target, null) && target == null;
    }
}
