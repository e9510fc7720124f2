/*
 * Gives lazily created, shared access to Role rows, with an id lookup and the list of roles
 * offered at sign-up.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;
using UnityEngine;

public class RoleRepository : GenericRepository<Role>, IRepository<Role>
{
    private static RoleRepository _instance;

    public static RoleRepository Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new RoleRepository();
            }

            return _instance;
        }
    }

    public Role FindOneById(int id)
    {
        return FindOne(x => x.id == id);
    }

    public List<Role> FindForSignUp()
    {
        // The query filters out ids 16, 8, 17 and 1, and the remaining rows are sorted by
        // ascending id in memory.
        return FindAll(x => x.id != 16 && x.id != 8 && x.id != 17 && x.id != 1).OrderBy(x => x.id).ToList();
    }
}
