/*
 * Serializable reply form of a province; ToProvince copies its three fields.
 */
using System;

[Serializable]
public class ProvinceLoad
{
    public int id;
    public string name;
    public int area_id;

    public Province ToProvince() => new(id, name, area_id);
}
