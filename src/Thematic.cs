/*
 * Thematic is the SQLite row for a topic keyed by id, tagged with the school level it belongs to
 * and with visible and checked flags; topics order by id.
 */
using System;
using SQLite;
using UnityEngine;

[Serializable]
public class Thematic : IComparable<Thematic>
{
    [PrimaryKey]
    public int id { get; set; }
    public string name { get; set; }
    public string description { get; set; }
    public int school_level { get; set; }

    public bool visible { get; set; }
    public bool is_checked { get; set; }

    public Thematic()
    {
        id = 0;
        name = "";
        description = "";
        school_level = 0;
        visible = true;
        is_checked = false;
    }

    /// <summary>
    /// Every argument has a default, so a call without arguments gives a visible, unchecked topic;
    /// text is copied as given, null included.
    /// </summary>
    public Thematic(int id = 0, string name = "", string description = "", int school_level = 0,
        bool visible = true, bool is_checked = false)
    {
        this.id = id;
        this.name = name;
        this.description = description;
        this.school_level = school_level;
        this.visible = visible;
        this.is_checked = is_checked;
    }

    public int CompareTo(Thematic other)
    {
        return id.CompareTo(other.id);
    }
}
