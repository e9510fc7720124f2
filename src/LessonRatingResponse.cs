/*
 * Rating reply holding a numeric status and a message text.
 */
using System;

[Serializable]
public class LessonRatingResponse
{
    public int status;
    public string message;
}
