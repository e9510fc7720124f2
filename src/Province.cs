/*
 * Province is the SQLite row for a province, keyed by id and holding an area id; provinces order
 * by id through CompareTo.
 */
using System;
using SQLite;
using UnityEngine;

[Serializable]
public class Province : IComparable<Province>
{
    [PrimaryKey]
    public int id { get; set; }
    public string name { get; set; }
    public int area_id { get; set; }

    public Province()
    {
        id = 0;
        name = "";
        area_id = 0;
    }

    public Province(int id, string name, int area_id)
    {
        this.id = id;
        this.name = name;
        this.area_id = area_id;
    }

    public int CompareTo(Province obj)
    {
        return this.id.CompareTo(obj.id);
    }
}
