/*
 * Role is the stored role row, keyed by id; its optional text holds JSON that GetOptional turns
 * into a RoleOption listing the lesson, thematic and grade ids the role may use. RoleOption
 * answers availability checks for single ids, and roles order by id.
 */
using System;
using System.Collections.Generic;

using SQLite;

using UnityEngine;

[Serializable]
public class Role : IComparable<Role>
{
    [PrimaryKey]
    public int id { get; set; }
    public string name { get; set; }
    public string display_name { get; set; }
    public int permission { get; set; }
    public string optional { get; set; }

    /// <summary>
    /// With no data, a role is the trial role with the TRIAL permission and no options.
    /// </summary>
    public Role()
    {
        id = 0;
        name = "Trial";
        display_name = "Dùng thử";
        permission = (int)UserPermission.TRIAL;
        optional = "";
    }

    public Role(int id, string name, string display_name, int permission, string optional)
    {
        this.id = id;
        this.name = name;
        this.display_name = display_name;
        this.permission = permission;
        this.optional = optional;
    }

    /// <summary>
    /// Only TEACHER and CUSTOM permissions read optional, and for them null, empty or blank text
    /// gives null; every other permission gets null as well.
    /// </summary>
    public RoleOption GetOptional()
    {
        UserPermission userRole = (UserPermission)permission;
        switch (userRole)
        {
            case UserPermission.TEACHER:
            case UserPermission.CUSTOM:
                if (!string.IsNullOrEmpty(optional) && !string.IsNullOrWhiteSpace(optional))
                {
                    return JsonUtility.FromJson<RoleOption>(optional);
                }
                return null;
            default:
                return null;
        }
    }

    public int CompareTo(Role other)
    {
        return id.CompareTo(other.id);
    }
}

[Serializable]
public class RoleOption
{
    public List<int> lesson;
    public List<int> thematics;
    public List<int> grades;

    /// <summary>
    /// A missing list counts as nothing available, so a null lesson list returns false for every
    /// id; the grade and thematic checks work the same way.
    /// </summary>
    public bool IsLessonAvailble(int lessonId)
    {
        return lesson?.Contains(lessonId) ?? false;
    }

    public bool IsGradeAvailble(int gradeId)
    {
        return grades?.Contains(gradeId) ?? false;
    }

    public bool IsThematicAvailble(int thematicId)
    {
        return thematics?.Contains(thematicId) ?? false;
    }
}
