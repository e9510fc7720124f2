/*
 * GradeLoad is the serializable reply form of a grade, and ToGrade copies it into Grade, the
 * SQLite row keyed by id. Grade keeps the intro, begin, chapter, outro and credit asset names with
 * their versions, and its constructors give empty strings rather than nulls for most text. Grades
 * compare by id, so sorting a list of them puts them in id order.
 */
using System;
using SQLite;
using UnityEngine;

[Serializable]
public class GradeLoad
{
    public int id;
    public string name;
    public string description;
    public string id_school_levels;
    /// <summary>
    /// The @ prefix lets the C# keyword checked serve as the field name, matching the reply's key.
    /// </summary>
    public bool @checked;
    public bool visible;
    public string intro;
    public string intro_version;
    public long intro_size;
    public string begin;
    public string begin_version;
    public long begin_size;
    public string chapter;
    public string chapter_version;
    public long chapter_size;
    public string outro;
    public string outro_version;
    public long outro_size;
    public string credit;
    public string credit_version;
    public long credit_size;
    public string version;
    public string title_grade;

    public Grade ToGrade() => new(id, name, description, visible, @checked, id_school_levels, intro, intro_version,
        begin, begin_version, chapter, chapter_version, outro, outro_version, credit, credit_version, version,
        title_grade);
}

[Serializable]
public class Grade : IComparable<Grade>
{
    [PrimaryKey]
    public int id { get; set; }
    public string name { get; set; }
    public string description { get; set; }
    public bool visible { get; set; }
    public bool is_checked { get; set; }
    public string id_school_levels { get; set; }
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
    public string version { get; set; }
    public string title_grade { get; set; }

    /// <summary>
    /// id_school_levels is the one text property left null here; every other string starts empty.
    /// </summary>
    public Grade()
    {
        id = 0;
        name = "";
        description = "";
        visible = false;
        is_checked = false;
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
        version = "";
        title_grade = "";
    }

    /// <summary>
    /// Each null text argument becomes an empty string, except name and id_school_levels, which are
    /// copied as given; e.g. a load with intro null stores intro as an empty string.
    /// </summary>
    public Grade(int id, string name, string description, bool visible, bool is_checked, string id_school_levels,
        string intro, string intro_version, string begin, string begin_version, string chapter, string chapter_version,
        string outro, string outro_version, string credit, string credit_version, string version, string title_grade)
    {
        this.id = id;
        this.name = name;
        this.description = description ?? "";
        this.visible = visible;
        this.is_checked = is_checked;
        this.id_school_levels = id_school_levels;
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
        this.version = version ?? "";
        this.title_grade = title_grade ?? "";
    }

    /// <summary>
    /// Orders by id alone, so a sorted list starts with the smallest id.
    /// </summary>
    public int CompareTo(Grade other)
    {
        return id.CompareTo(other.id);
    }
}
