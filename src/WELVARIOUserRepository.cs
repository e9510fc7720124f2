/*
 * Gives lazily created, shared access to stored users, keyed in practice by email.
 */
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

    /// <summary>
    /// Returns the passed object in both branches, never the stored row.
    /// </summary>
    public WELVARIOUser AddUser(WELVARIOUser user)
    {
        WELVARIOUser existingUser = FindOneByEmail(user.email);

        if (existingUser == null)
        {
            Insert(user);
            return user;
        }
        else
        {
            // The incoming user takes its lessons from the stored row before the update, so a
            // login or registration does not replace the lessons saved on the device.
            user.lessons = existingUser.lessons;
            Update(user);
            return user;
        }
    }

    public WELVARIOUser FindOneByEmail(string email)
    {
        return FindOne(x => x.email == email);
    }
}
