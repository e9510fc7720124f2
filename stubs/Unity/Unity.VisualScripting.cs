// Stand-in for the one member of Unity Visual Scripting that the code calls:
// UnityObjectUtility.IsDestroyed, true for a reference to an object that has been destroyed.
namespace Unity.VisualScripting
{
    public static class UnityObjectUtility
    {
        /// <summary>True when the reference is not null but the object behind it has been destroyed.</summary>
        public static bool IsDestroyed(this UnityEngine.Object target) => !(target is null) && target == null;
    }
}
