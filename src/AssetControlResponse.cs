/*
 * JSON-serializable shapes for an asset settings reply: AssetControlResponse wraps one
 * AssetControl, and AssetController holds a url and version pair.
 */
using System;
using UnityEngine;

[Serializable]
public class AssetControl
{
    public long id;
    public string background_app;
    public string background_version;
    public string music_app;
    public string music_version;
    public int change_grade_status;
    public long music_app_size;
    public long background_app_size;
}

[Serializable]
public class AssetController
{
    public string url;
    public string version;
}

[Serializable]
public class AssetControlResponse
{
    public AssetControl setting;
}
