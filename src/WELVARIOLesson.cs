/*
 * LessonItem is a lesson as listed in a reply, and WELVARIOLesson wraps an array of them with the
 * reply code, message and error, stored with code as its SQLite key and ordered by code.
 */
using System;
using SQLite;
using UnityEngine;

[Serializable]
public class LessonItem
{
    public int id;
    public string name;
    public int grade_id;
    public int thematic_id;
    public string background_audio;
    public string background_image;
    public int is_public;
    public int order;
    public int stt;
    public int @checked;
    public string created_at;
    public string updated_at;
    public string deleted_at;
    public int state;

    /// <summary>
    /// Same path form as Lesson.ZipPath, so an item and a Lesson with the same id point to one zip
    /// file.
    /// </summary>
    public string ZipPath
    {
        get { return String.Format("{0}{1}.zip", AppConstants.ZipDir, id); }
    }
}

[Serializable]
public class WELVARIOLesson : IComparable<WELVARIOLesson>
{
    [PrimaryKey]
    public int code { get; set; }
    public string message { get; set; }
    public string error { get; set; }
    public LessonItem[] data { get; set; }

    public WELVARIOLesson()
    {
    }

    public WELVARIOLesson(int code, string message, string error, LessonItem[] data)
    {
        this.code = code;
        this.message = message;
        this.error = error;
        this.data = data;
    }

    public int CompareTo(WELVARIOLesson other)
    {
        return code.CompareTo(other.code);
    }
}
