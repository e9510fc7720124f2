/*
 * LessonLearned tracks which lesson ids a learner finished and which one came last, and writes
 * itself to JSON through JsonUtility. Lesson is a lesson row that also works out where its zip
 * lives and where its extracted data sits on disk. LessonGuide, LessonPart and LessonPlay describe
 * the parts of a lesson being played.
 */
using System;
using System.Collections.Generic;
using SQLite;
using UnityEngine;

public class LessonLearned
{
    /// <summary>
    /// Kept free of duplicates by PushCompletedLesson.
    /// </summary>
    public List<int> lessons;
    public int last_lesson;

    public LessonLearned()
    {
        lessons = new List<int>();
    }

    public bool IsCompletedLesson(int lessonId)
    {
        return lessons.Contains(lessonId);
    }

    /// <summary>
    /// Adds the id only once, but with last true still moves last_lesson to it; e.g. lessons [3, 5]
    /// and a push of 3 leave the list as [3, 5] and set last_lesson to 3.
    /// </summary>
    public void PushCompletedLesson(int lessonId, bool last = true)
    {
        if (!lessons.Contains(lessonId))
        {
            lessons.Add(lessonId);
        }

        if (last)
        {
            last_lesson = lessonId;
        }
    }

    public string ToJson()
    {
        return JsonUtility.ToJson(this);
    }
}

[Serializable]
public class Lesson
{
    public int id { get; set; }
    public int order { get; set; }
    public string name { get; set; }
    public int grade_id { get; set; }
    public int thematic_id { get; set; }
    public int is_public { get; set; }
    public int state { get; set; }

    public int stt { get; set; }
    public bool isLock { get; set; }
    public int @checked { get; set; }

    public Lesson()
    {
        id = 0;
        order = 0;
        name = "";
        grade_id = 0;
        thematic_id = 0;
        is_public = 0;
        state = 0;
        stt = 0;
        isLock = false;
        @checked = 0;
    }

    public Lesson(int id, int order, string name, int grade_id, int thematic_id, int is_public, int state, int stt,
        int @checked,
        bool isLock)
    {
        this.id = id;
        this.order = order;
        this.name = name;
        this.grade_id = grade_id;
        this.thematic_id = thematic_id;
        this.is_public = is_public;
        this.state = state;
        this.stt = stt;
        this.isLock = isLock;
        this.@checked = @checked;
    }

    /// <summary>
    /// ZipDir followed by the id and .zip; id 42 gives ZipDir + "42.zip".
    /// </summary>
    public string ZipPath
    {
        get { return String.Format("{0}{1}.zip", AppConstants.ZipDir, id); }
    }

    public string DownloadUrl
    {
        get
        {
            return String.Format("{0}/download-zip?lessonId={1}", "http://apiv2.lessonhub.example:8080/api", id);
        }
    }

    public string ExtractPath
    {
        get { return String.Format("{0}{1}", AppConstants.ExtractDir, id); }
    }

    /// <summary>
    /// Picks the folder holding config.json: the extract folder itself, else the first subfolder
    /// from FileUtil.GetDirectories that has one, else the extract folder anyway; the result always
    /// ends in a slash.
    /// </summary>
    public string DataPath
    {
        get
        {
            var path = ExtractPath;
            if (FileUtil.FileExists(path + "/config.json"))
            {
                return path + "/";
            }

            // Searches one level down only; a config.json nested deeper is not found.
            var folders = FileUtil.GetDirectories(path);
            foreach (var folder in folders)
            {
                if (FileUtil.FileExists(folder + "/config.json"))
                {
                    return folder + "/";
                }
            }
            return path + "/";
        }
    }
}

[Serializable]
public class LessonGuide
{
    public string title;
    public List<string> contents;
}

[Serializable]
public class LessonPart
{
    public string type;
    public string path;
    public string title;
    public string outline;
    public int display_countdown;
    public int type_countdown;
    public int display_timer;
    public LessonGuide guide;
}

[Serializable]
public class LessonPlay
{
    public List<LessonPart> parts;
    public int grade_id;
    public string path;
}
