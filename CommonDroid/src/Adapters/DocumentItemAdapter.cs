/*
 * Renders Document entries as four-line rows showing the date, the folder description, the subject
 * and the file name. Each value goes through SetTextIfExists with "-" as its fallback. Row views
 * are created once and cached in a ViewHolder stored in the row's Tag, then refilled whenever a
 * row is recycled. Dispose releases the inflater and drops the list, which leaves Count at zero.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using CommonDroid.Extensions;
using Core.Utils;
using Domain;
using Java.Lang;

namespace CommonDroid.Adapters
{
    public sealed class DocumentItemAdapter : BaseAdapter
    {
        private Context _context;
        private LayoutInflater _inflater;
        private IList<Document> _documents;

        /// <summary>
        /// Fallback text passed to SetTextIfExists for each of the four lines.
        /// </summary>
        private const string emptyField = "-";

        private class ViewHolder : Java.Lang.Object
        {
            public TextView LblName;
            public TextView LblDate;
            public TextView LblSubject;
            public TextView LblFileName;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override int Count
        {
            get
            {
                if (_documents != null)
                    return _documents.Count;
                else
                    return 0;
            }
        }

        public override Object GetItem(int position)
        {
            return null;
        }

        public DocumentItemAdapter(Context ctx, IList<Document> items)
        {
            _context = ctx;
            _documents = items;
            _inflater = (LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A position past the end of the list returns the recycled view untouched instead of
            // indexing out of range.
            if (_documents.Count <= position)
                return convertView;

            var item = _documents[position];

            ViewHolder ret;
            if (convertView == null)
            {
                // Passing the parent with attachToRoot false applies the parent's layout
                // parameters without adding the row to it; the list view adds the row itself.
                convertView = _inflater.Inflate(Resource.Layout.item_document, parent, false);

                ret = new ViewHolder
                {
                    LblName = convertView.FindViewById<TextView>(Resource.Id.txt_second_line),
                    LblDate = convertView.FindViewById<TextView>(Resource.Id.txt_first_line),
                    LblSubject = convertView.FindViewById<TextView>(Resource.Id.txt_third_line),
                    LblFileName = convertView.FindViewById<TextView>(Resource.Id.txt_fourth_line)
                };

                convertView.Tag = ret;
            }
            else
                ret = (ViewHolder)convertView.Tag;

            ret.LblName.SetTextIfExists(item.FolderDescription, emptyField);
            // ToShortDateString uses the current culture's short date pattern.
            ret.LblDate.SetTextIfExists(item.Date.ToShortDateString(), emptyField);
            ret.LblSubject.SetTextIfExists(item.Subject, emptyField);
            ret.LblFileName.SetTextIfExists(item.Name, emptyField);

            return convertView;
        }

        /// <summary>
        /// Disposes the inflater only when present and clears the list, so Count then reports 0.
        /// </summary>
        public void Dispose()
        {
            if (_inflater != null)
            {
                _inflater.Dispose();
                _inflater = null;
            }

            _context = null;
            _documents = null;
        }
    }
}
