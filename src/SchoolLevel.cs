/*
 * SchoolLevel is the SQLite row for a school level keyed by id, holding intro, begin, chapter,
 * outro and credit asset names, each with a version string. Both constructors store empty strings
 * rather than null for the asset fields; the full constructor copies name as given. Levels order
 * by id.
 */
using System;
using SQLite;
using UnityEngine;

[Serializable]
public class SchoolLevel : IComparable<SchoolLevel>
{
    [PrimaryKey]
    public int id { get; set; }
    public string name { get; set; }
    public string intro { get; set; }
    public string intro_version { get; set; }
    public string begin { get; set; }
    public string begin_version { get; set; }
    public string chapter { get; set; }
    public string chapter_version { get; set; }
    public string outro { get; set; }
    public string outro_version { get; set; }
    public string credit { get; set; }
    public string credit_version { get; set; }

    public SchoolLevel()
    {
        id = 0;
        name = "";
        intro = "";
        intro_version = "";
        begin = "";
        begin_version = "";
        chapter = "";
        chapter_version = "";
        outro = "";
        outro_version = "";
        credit = "";
        credit_version = "";
    }

    /// <summary>
    /// Each null asset name or version becomes an empty string; e.g. passing chapter as null stores
    /// chapter as an empty string.
    /// </summary>
    public SchoolLevel(int id, string name, string intro, string intro_version, string begin, string begin_version,
        string chapter, string chapter_version, string outro, string outro_version, string credit,
        string credit_version)
    {
        this.id = id;
        this.name = name;
        this.intro = intro ?? "";
        this.intro_version = intro_version ?? "";
        this.begin = begin ?? "";
        this.begin_version = begin_version ?? "";
        this.chapter = chapter ?? "";
        this.chapter_version = chapter_version ?? "";
        this.outro = outro ?? "";
        this.outro_version = outro_version ?? "";
        this.credit = credit ?? "";
        this.credit_version = credit_version ?? "";
    }

    /// <summary>
    /// Sorting a list of levels therefore puts the smallest id first.
    /// </summary>
    public int CompareTo(SchoolLevel other)
    {
        return id.CompareTo(other.id);
    }
}
