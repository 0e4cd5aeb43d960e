/*
 * Binds a list of Folder objects to rows of the item_case layout, one row per folder, and reuses
 * inflated rows through a holder kept in each row's Tag. The constructor stores the list and gets
 * the inflater. GetView then reads the folder at the given position and writes its date, status,
 * responsible, name, subject and number into the holder's labels. The list is held by reference,
 * so a caller that changes it must call NotifyDataSetChanged before Count and the rows reflect the
 * change.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Core;
using Core.Utils;
using Domain;
using Java.Lang;

namespace CommonDroid.Adapters
{
    /// <summary>
    /// Case (Folder) list adapter. It is not sealed so that the paged variant can trigger page
    /// loads from GetView.
    /// </summary>
    public class CaseItemAdapter : BaseAdapter
    {
        /// <summary>
        /// Set only when the constructor gets a context.
        /// </summary>
        private readonly LayoutInflater _inflater;
        /// <summary>
        /// Protected so the paged subclass can cast it to an Activity when it shows the network
        /// dialog.
        /// </summary>
        protected Context _context;
        /// <summary>
        /// The caller's own list instance, read live by Count and GetView.
        /// </summary>
        private IList<Folder> _cases;

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in View.Tag, which takes a Java
        /// object.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public TextView LblFirstLine;
            public TextView LblSecondLine;
            public TextView LblThirdLine;

            public TextView LblDate;
            public TextView LblState;
            public TextView LblResponsible;
        }

        /// <summary>
        /// Always returns null. Rows are identified only by position through GetItemId.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Zero when the list is null, either after Dispose or when the constructor returned early
        /// on a null context.
        /// </summary>
        public override int Count
        {
            get
            {
                if (_cases != null)
                    return _cases.Count;
                else
                    return 0;
            }
        }

        public CaseItemAdapter(Context ctx, IList<Folder> items)
        {
            // A null context leaves _inflater null, so GetView and Dispose will fail.
            if (ctx == null)
                return;

            _context = ctx;
            _cases = items;
            _inflater = _context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            if (_cases == null)
                return convertView;

            var item = _cases[position];

            ViewHolder ret;
            // Only new rows are inflated and have their labels looked up. Recycled rows reuse the
            // holder stored in their Tag.
            if (convertView == null)
            {
                // Inflated with a null parent, so the ListView supplies the row's layout
                // parameters.
                convertView = _inflater.Inflate(Resource.Layout.item_case, null);

                ret = new ViewHolder
                {
                    LblFirstLine = convertView.FindViewById<TextView>(Resource.Id.first_line),
                    LblSecondLine = convertView.FindViewById<TextView>(Resource.Id.second_line),
                    LblThirdLine =
                        convertView.FindViewById<TextView>(Resource.Id.third_line),
                    LblDate = convertView.FindViewById<TextView>(Resource.Id.txt_first_line),
                    LblState = convertView.FindViewById<TextView>(Resource.Id.lbl_state),
                    LblResponsible = convertView.FindViewById<TextView>(Resource.Id.lbl_responsible)
                };
                convertView.Tag = ret;
            }
            else
                ret = (ViewHolder)convertView.Tag;

            // DateTime.MinValue marks a missing start date, and that row shows a blank date.
            ret.LblDate.Text = item.StartDate != DateTime.MinValue ? item.StartDate.DateToString() : string.Empty;
            // Every label is reassigned on each call, so a recycled row never keeps the previous
            // folder's values.
            ret.LblState.Text = string.IsNullOrEmpty(item.Status) ? string.Empty : item.Status; 
            ret.LblResponsible.Text = string.IsNullOrEmpty(item.Responsible) ? string.Empty : item.Responsible; 

            //title

            ret.LblFirstLine.Text = item.Name;
            ret.LblSecondLine.Text = string.IsNullOrEmpty(item.Subject) ? string.Empty : item.Subject;

            //number
            ret.LblThirdLine.Text = item.Number;

            return convertView;
        }

        public void Dispose()
        {
            // Fails when the constructor got a null context, because the inflater is then null.
            _inflater.Dispose();
            _context = null;
            _cases = null;
            base.Dispose();
        }
    }
}
