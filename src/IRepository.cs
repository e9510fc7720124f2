/*
 * Generic data-access contract over items of type T: finds by LINQ expression predicates, plus
 * insert, update, delete and insert-or-update, most of which return an int.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

public interface IRepository<T>
{
    List<T> FindAll();
    List<T> FindAll(Expression<Func<T, bool>> predExpr);
    T FindOne(Expression<Func<T, bool>> predExpr);
    int Insert(T obj);
    int Insert(IEnumerable<T> list);
    int Delete(T obj);
    int Delete();
    int Update(T obj);
    int Update(IEnumerable<T> list);
    int InsertOrUpdate(T obj);
    void InsertOrUpdate(IEnumerable<T> list);
}
