/*
 * Extends CaseItemAdapter with endless scrolling over a CasesPagedEnumerable. Drawing the last row
 * while the pager reports more pages fetches the next page, raises PageLoaded with the current
 * page number and items, and refreshes the list. LoadNextPage runs without being awaited and
 * catches failures itself. LoadNextPageAsync can be awaited, honours a cancellation token and lets
 * fetch errors reach its caller.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Core;
using System.Threading.Tasks;
using System.Threading;

namespace CommonDroid.Adapters
{
    public sealed class CaseItemPagedAdapter : CaseItemAdapter
    {
        private CasesPagedEnumerable _pager;

        public event Action<int, IList<Domain.Folder>> PageLoaded;

        public CaseItemPagedAdapter(Context ctx, CasesPagedEnumerable pager) : base(ctx, pager.Items)
        {
            _pager = pager;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
			// Reaching the last row is what starts the next fetch, so scrolling to the end of the
			// list loads more cases.
			if (position == this.Count - 1 && _pager.HasMorePages)
			{
				LoadNextPage();
			}

            return base.GetView(position, convertView, parent);
        }

        /// <summary>
        /// async void: a page that fails to load shows the network prompt; the pager has then
        /// dropped its items, so the list is redrawn empty.
        /// </summary>
        public async void LoadNextPage()
        {
            try
            {
                await _pager.GetNextPageAsync();
            }
            catch
            {
                Utils.UIUtils.NetworkRequiredDialog((Android.App.Activity)_context);
            }
            if (PageLoaded != null) 
                PageLoaded(_pager.CurrentPage, _pager.Items);
            NotifyDataSetChanged();
        }

        public async Task LoadNextPageAsync(CancellationToken? ct = null)
        {
            // Cancellation is checked both before and after the fetch; when it is set, the pager
            // is reset and neither PageLoaded nor a refresh happens.
            if (ct != null && ct.Value.IsCancellationRequested)
            {
                _pager.Reset();
                return;
            }
            await _pager.GetNextPageAsync();
            if (ct != null && ct.Value.IsCancellationRequested)
            {
                _pager.Reset();
                return;
            }
            if (PageLoaded != null)
                PageLoaded(_pager.CurrentPage, _pager.Items);
            NotifyDataSetChanged();
        }
    }
}
