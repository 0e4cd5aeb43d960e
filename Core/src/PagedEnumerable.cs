/*
 * Base for lists loaded page by page. Subclasses supply RetrievePageAsync, and GetNextPageAsync
 * collects the results in Items while tracking the next page number and whether paging has ended.
 * Reset starts over from page 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Core
{
    public abstract class PagedEnumerable<T> : IPagedEnumerable<T>
    {
        private bool _finished;

        public int PageSize { get; set; }
        public int CurrentPage { get; set; }
        public List<T> Items { get; set; }
        /// <summary>
        /// For example, with PageSize 50 and 50 items in total, page 0 returns 50 items and this
        /// stays true. Page 1 then returns none and it turns false.
        /// </summary>
        public bool HasMorePages => !_finished;

        protected PagedEnumerable(int pageSize)
        {
            CurrentPage = 0;
            PageSize = pageSize;
            Items = new List<T>();
        }

        public abstract Task<IEnumerable<T>> RetrievePageAsync(int requestedPage);

        public virtual void Reset()
        {
            CurrentPage = 0;
            _finished = false;
            Items.Clear();
        }

        public async Task<IEnumerable<T>> GetNextPageAsync()
        {
            if (_finished)
            {
                // A finished list throws on every call until Reset, so callers should check
                // HasMorePages first.
                throw new Exception();
            }

            try
            {
                // Pages are zero-based: the first call requests page 0 and leaves CurrentPage at
                // 1.
                var page = await RetrievePageAsync(CurrentPage++);
                var hasItems = page != null && page.Any();
                _finished |= !hasItems;
                if (hasItems)
                {
                    AddPage(page);
                }
                return page;
            }
            catch (Exception)
            {
                CurrentPage--;
                Reset();
                // This flag is set after Reset because Reset clears it. A failed fetch therefore
                // discards the loaded items and blocks paging until the next Reset.
                _finished = true;
                throw;
            }
        }

        protected virtual void AddPage(IEnumerable<T> page)
        {
            Items.AddRange(page);
        }

        public virtual bool RemoveItem(T item)
        {
            return Items.Remove(item);
        }

        public virtual void AddItem(T item, bool addOnTop)
        {
            if (addOnTop)
            {
                Items.Insert(0, item);
                return;
            }
            Items.Add(item);
        }
    }
}
