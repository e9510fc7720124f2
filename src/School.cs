/*
 * School is the SQLite row for a school keyed by id, holding its license key and the ids of its
 * school level and district; schools order by id.
 */
using System;
using SQLite;
using UnityEngine;

[Serializable]
public class School : IComparable<School>
{
    [PrimaryKey]
    public int id { get; set; }
    public string name { get; set; }
    public string license_key { get; set; }
    public int school_level_id { get; set; }
    public int district_id { get; set; }

    /// <summary>
    /// An all-empty school: id 0, blank name and key, zero level and district.
    /// </summary>
    public School()
    {
        id = 0;
        name = "";
        license_key = "";
        school_level_id = 0;
        district_id = 0;
    }

    public School(int id, string name, string license_key, int school_level_id, int district_id)
    {
        this.id = id;
        this.name = name;
        this.license_key = license_key;
        this.school_level_id = school_level_id;
        this.district_id = district_id;
    }

    public int CompareTo(School other)
    {
        return this.id.CompareTo(other.id);
    }
}
