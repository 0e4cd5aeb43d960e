/*
 * List adapter for appointment costs. Each row shows the cost's description, its date (through
 * DateTimeUtils) and its quantity. The list starts empty and is set through SetItemsAndRefresh,
 * which also refreshes the view. Because GetItem returns null, the indexer is how a caller gets a
 * cost by position.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Domain;
using System.Collections.Generic;
using Core.Utils;

namespace CommonDroid.Adapters
{
    public class CostItemAdapter : BaseAdapter
    {
        private readonly LayoutInflater _inflater;
        private readonly Context _context;
        private IList<AppointmentCost> _costs;

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }
        public override int Count
        {
            get { return _costs == null ? 0 : _costs.Count; }
        }

        public CostItemAdapter(Context ctx)
        {
            if (ctx == null) return;

            _context = ctx;
            _inflater = _context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
        {
            if (_costs == null) return convertView;

            // The row view is reused when Android passes one in; its ViewHolder comes back from
            // the Tag, so each bind only sets the text.
            AppointmentCost cost = _costs[position];
            ViewHolder holder;

            if (convertView == null)
            {
                convertView = _inflater.Inflate(Resource.Layout.CostItem, null);
                holder = new ViewHolder()
                {
                    LblFirstLine = convertView.FindViewById<TextView>(Resource.Id.lblContactName),
                    LblSecondLine = convertView.FindViewById<TextView>(Resource.Id.lblContactRole),
                    LblHours = convertView.FindViewById<TextView>(Resource.Id.lblHours),
                };
                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }

            holder.LblFirstLine.Text = cost.Description;
            holder.LblSecondLine.Text = DateTimeUtils.DateToString(cost.Date);
            holder.LblHours.Text = cost.Qty.ToString();

            return convertView;
        }

        /// <summary>
        /// Stores the caller's list itself rather than a copy, then triggers a redraw; passing null
        /// empties the list.
        /// </summary>
        public void SetItemsAndRefresh(IList<AppointmentCost> costs)
        {
            _costs = costs;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Reads the stored list directly, so an index out of range, or a list not yet set, fails
        /// there.
        /// </summary>
        public AppointmentCost this[int index]
        {
            get { return _costs[index]; }
        }

        class ViewHolder : Java.Lang.Object
        {
            public TextView LblFirstLine;
            public TextView LblSecondLine;
            public TextView LblHours;
        }
    }
}
