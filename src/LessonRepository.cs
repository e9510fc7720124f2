/*
 * Gives one lazily created, shared repository for Lesson rows, using only the generic queries and
 * writes.
 */
using SQLite;
using UnityEngine;

public class LessonRepository : GenericRepository<Lesson>, IRepository<Lesson>
{
    private static LessonRepository _instance;

    public static LessonRepository Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new LessonRepository();
            }

            return _instance;
        }
    }
}
