/*
 * Wraps the SQLite connection held by DatabaseConnector in typed reads and writes for any row
 * class T; each subclass fixes T and adds its own lookups. Every call goes through that same
 * connection, so all repositories work on one database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SQLite;
using UnityEngine;

public class GenericRepository<T> where T : class, new()
{
    /// <summary>
    /// A new TableQuery is built on every access, so each query starts with no filter.
    /// </summary>
    public TableQuery<T> Table => DatabaseConnector.Instance.Connection.Table<T>();

    public List<T> FindAll()
    {
        return Table.ToList();
    }

    public List<T> FindAll(Expression<Func<T, bool>> predExpr)
    {
        TableQuery<T> query = Table.Where(predExpr);
        List<T> result = query.ToList();
        return result;
    }

    public T FindOne(Expression<Func<T, bool>> predExpr)
    {
        // Returns null when nothing matches, because T is constrained to a class.
        return Table.FirstOrDefault(predExpr);
    }

    public int Insert(T obj)
    {
        return DatabaseConnector.Instance.Connection.Insert(obj);
    }

    public int Insert(IEnumerable<T> list)
    {
        return DatabaseConnector.Instance.Connection.InsertAll(list);
    }

    public int Delete(T obj)
    {
        return DatabaseConnector.Instance.Connection.Delete(obj);
    }

    public int Delete()
    {
        // Deletes every row of table T, not a single object.
        return DatabaseConnector.Instance.Connection.DeleteAll<T>();
    }

    public int Update(T obj)
    {
        return DatabaseConnector.Instance.Connection.Update(obj);
    }

    public int Update(IEnumerable<T> list)
    {
        return DatabaseConnector.Instance.Connection.UpdateAll(list);
    }

    public int InsertOrUpdate(T obj)
    {
        return DatabaseConnector.Instance.Connection.InsertOrReplace(obj);
    }

    /// <summary>
    /// A null list is ignored; each item is written by its own InsertOrReplace call, and no row
    /// count is returned.
    /// </summary>
    public void InsertOrUpdate(IEnumerable<T> list)
    {
        if (list == null)
        {
            return;
        }

        foreach (var obj in list)
        {
            DatabaseConnector.Instance.Connection.InsertOrReplace(obj);
        }
    }
}
