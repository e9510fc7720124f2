/*
 * Gives lazily created, shared access to School rows in the local store, with an id lookup.
 */
using SQLite;
using UnityEngine;

public class SchoolRepository : GenericRepository<School>, IRepository<School>
{
    private static SchoolRepository _instance;

    public static SchoolRepository Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SchoolRepository();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Returns null when no School row matches.
    /// </summary>
    public School FindOneById(int id)
    {
        return FindOne(x => x.id == id);
    }
}
