/*
 * Update entries, one PlatformUpdateLoad each for win, mac, ios and android.
 */
using System;

[Serializable]
public class UpdateLoad
{
    public PlatformUpdateLoad win;
    public PlatformUpdateLoad mac;
    public PlatformUpdateLoad ios;
    public PlatformUpdateLoad android;
}
