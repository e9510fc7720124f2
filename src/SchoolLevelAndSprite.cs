using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A serializable pair of a school level number and a background sprite reference, plus a loaded
/// sprite field that is hidden in the Inspector.
/// </summary>
[System.Serializable]
public class SchoolLevelAndSprite
{
    public int school_level;
    public AssetReferenceT<Sprite> bgRef;
    [HideInInspector]
    public Sprite bg;
}
