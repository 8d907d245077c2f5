/*
 * Declares lookup by integer id, listing of all items and adding, for one item type.
 */
using System.Collections.Generic;

namespace Sample.Shop
{
    public interface IRepository<T>
    {
        T Find(int id);
        IEnumerable<T> All();
        void Add(T item);
    }
}
