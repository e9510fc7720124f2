/*
 * Plain data structs: a serializable lesson rating with id, rate points, email and comment, and an
 * internal login payload.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

[Serializable]
public struct LessonRatingData
{
    public int id;
    public int rate_point;
    public string email;
    public string comment;
}

internal struct LoginData
{
    public string email;
    public string password;
    public string device_id;
    public int ignore;
}
