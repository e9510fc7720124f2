using SQLite;
using UnityEngine;

public class WELVARIOUserRepository : GenericRepository<WELVARIOUser>, IRepository<WELVARIOUser>
{
    private static WELVARIOUserRepository _instance;

    public static WELVARIOUserRepository Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new WELVARIOUserRepository();
            }

            return _instance;
        }
    }

    public WELVARIOUser AddUser(WELVARIOUser obj)
    {
        WELVARIOUser existingUser = FindOneByEmail(obj.email);

        if (existingUser == null)
        {
            Insert(obj);
            return obj;
        }
        else
        {
            obj.lessons = existingUser.lessons;
            Update(obj);
            return obj;
        }
    }

    public WELVARIOUser FindOneByEmail(string email)
    {
        return FindOne(x => x.email == email);
    }
}
