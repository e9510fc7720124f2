/*
 * Gives lazily created, shared access to Province rows in the local store, with a lookup by id.
 */
using SQLite;
using UnityEngine;

public class ProvinceRepository : GenericRepository<Province>, IRepository<Province>
{
    private static ProvinceRepository _instance;

    public static ProvinceRepository Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ProvinceRepository();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Returns null when no Province row has the given id.
    /// </summary>
    public Province FindOneById(int id)
    {
        return FindOne(x => x.id == id);
    }
}
