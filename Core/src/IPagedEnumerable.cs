/*
 * A list read in pages: loaded items, whether more remain, the next page, and a reset.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core
{
    public interface IPagedEnumerable<T>
    {
        List<T> Items { get; }
        bool HasMorePages { get; }
        Task<IEnumerable<T>> GetNextPageAsync();
        void Reset();
    }
}
