/*
 * Notification with id, title, content and a repeat flag.
 */
using System;

[Serializable]
public class NotifyLoad
{
    public int id;
    public string title;
    public string content;
    public bool repeat;
}
