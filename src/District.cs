/*
 * DistrictLoad is the serializable reply form that ToDistrict turns into a District, the SQLite
 * row keyed by id and ordered by id.
 */
using System;
using SQLite;
using UnityEngine;

[Serializable]
public class DistrictLoad
{
    public int id;
    public string name;
    public int province_id;

    public District ToDistrict() => new(id, name, province_id);
}

[Serializable]
public class District : IComparable<District>
{
    [PrimaryKey]
    public int id { get; set; }
    public string name { get; set; }
    /// <summary>
    /// Filled only by the three-argument constructor, from name passed through
    /// StringUtil.ReplaceVnText; the parameterless constructor leaves it null.
    /// </summary>
    public string s_name { get; set; }
    public int province_id { get; set; }

    public District()
    {
        id = 0;
        name = "";
        province_id = 0;
    }

    public District(int id, string name, int province_id)
    {
        this.id = id;
        this.name = name;
        this.s_name = StringUtil.ReplaceVnText(name);
        this.province_id = province_id;
    }

    public int CompareTo(District other)
    {
        return id.CompareTo(other.id);
    }
}
