/*
 * One platform's update entry: version, download and open addresses, file name, required flag.
 */
using System;

[Serializable]
public class PlatformUpdateLoad
{
    public string version;
    public string download_url;
    public string open_url;
    public string filename;
    public bool required;
}
