/*
 * Gives lazily created, shared access to Grade rows in the local database, with an id lookup.
 */
using SQLite;
using UnityEngine;

public class GradeRepository : GenericRepository<Grade>, IRepository<Grade>
{
    private static GradeRepository _instance;

    public static GradeRepository Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GradeRepository();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Returns null when no Grade row matches.
    /// </summary>
    public Grade FindOneById(int id)
    {
        return FindOne(x => x.id == id);
    }
}
