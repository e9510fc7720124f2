/*
 * Reply wrapping one lesson's id, name and file size.
 */
using System;

[Serializable]
public class LessonInfo
{
    public long id;
    public string name;
    public long file_size;
}

[Serializable]
public class LessonInfoResponse
{
    public LessonInfo lesson;
}
