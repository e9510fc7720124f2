/*
 * Serializable record of one contact text with its id and timestamp strings.
 */
using System;

[Serializable]
public class ContactInfo
{
    public string id;
    public string contact_info;
    public string created_at;
    public string updated_at;
    public string deleted_at;
}
