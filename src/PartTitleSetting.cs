/*
 * Serializable entry pairing a lookup id with a title prefab and a text override flag.
 */
using System;
using UnityEngine.AddressableAssets;

[Serializable]
public class PartTitleSetting
{
    public string id;

    public AssetReferenceGameObject assetRef;

    public bool overrideText;
}
