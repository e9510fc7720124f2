/*
 * Converts Unix seconds, fractions and negatives allowed, into a UTC DateTime by adding them to
 * the epoch.
 */
using System;
using UnityEngine;

public class DateTimeUtil
{
    public static System.DateTime UnixTimeStampToDateTime(double unixTimeStamp)
    {
        // Unix timestamp is seconds past epoch
        System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
        dateTime = dateTime.AddSeconds(unixTimeStamp);
        return dateTime;
    }
}
