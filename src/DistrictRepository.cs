/*
 * Gives lazily created, shared access to District rows in the local SQLite store, with an id
 * lookup.
 */
using SQLite;
using UnityEngine;

public class DistrictRepository : GenericRepository<District>, IRepository<District>
{
    private static DistrictRepository _instance;

    public static DistrictRepository Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DistrictRepository();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Returns null when no District row has this id.
    /// </summary>
    public District FindOneById(int id)
    {
        return FindOne(x => x.id == id);
    }
}
