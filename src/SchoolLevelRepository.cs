/*
 * Gives lazily created, shared access to SchoolLevel rows in the local database, with a lookup by
 * id.
 */
using SQLite;
using UnityEngine;

public class SchoolLevelRepository : GenericRepository<SchoolLevel>, IRepository<SchoolLevel>
{
    private static SchoolLevelRepository _instance;

    public static SchoolLevelRepository Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SchoolLevelRepository();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Returns null when no SchoolLevel has this id.
    /// </summary>
    public SchoolLevel FindOneById(int id)
    {
        return FindOne(x => x.id == id);
    }
}
