/*
 * Shows a list of arbitrary items as single-text rows of the widget_list_item layout, with the
 * text of each row produced by a caller-supplied converter. The constructor stores the list and
 * converter and builds an alphabet section index from that same converter. The ISectionIndexer
 * methods pass straight through to this index. GetView reuses rows through a holder in each row's
 * Tag and writes the converted text for the position, and Dispose clears every reference.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using CommonDroid.Utils;
using Java.Lang;

namespace CommonDroid.Adapters
{
    /// <summary>
    /// Single-text picker list with an alphabet index for fast scrolling. The row text comes from
    /// _itemConverter.
    /// </summary>
    public sealed class ListViewDialogAdapter<T> : BaseAdapter, Android.Widget.ISectionIndexer
    {
        private LayoutInflater _inflater;
        private Context _context;
        private IList<T> _items;
        /// <summary>
        /// Called by GetView for each row drawn and by the section indexer for every item.
        /// </summary>
        private Func<T, string> _itemConverter;
        private AlphabetSectionsIndexer<T> _alphabetSectionsIndexer;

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
            get
            {
                if (_items != null)
                    return _items.Count;
                else return 0;
            }
        }

        /// <summary>
        /// Stored in the row's Tag so that recycled rows skip the view lookup.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public TextView LblMainText;
        }

        public ListViewDialogAdapter(Context ctx, IList<T> items, Func<T, string> itemConverter)
        {
            _context = ctx;
            _items = items;
            _itemConverter = itemConverter;
            // There is no null check, so a null context throws here.
            _inflater = (LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService);

            // Sections use _itemConverter, as the rows do, and nothing rebuilds them after the list
            // changes.
            _alphabetSectionsIndexer = new AlphabetSectionsIndexer<T>(items, itemConverter);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder ret;
            // Only new rows are inflated, with a null parent, so the ListView supplies the row's
            // layout parameters.
            if (convertView == null)
            {
                convertView = _inflater.Inflate(Resource.Layout.widget_list_item, null);

                ret = new ViewHolder
                {
                    LblMainText = convertView.FindViewById<TextView>(Resource.Id.lbl_second_line)
                };

                convertView.Tag = ret;
            }
            else
                ret = (ViewHolder)convertView.Tag;

            // With a null list, a recycled row keeps its old text.
            if (_items != null)
            {
                var item = _items[position];
                ret.LblMainText.Text = _itemConverter(item);
            }

            return convertView;
        }

        /// <summary>
        /// After this, Count returns zero, and the section methods throw because the index is null.
        /// </summary>
        public void Dispose()
        {
            _inflater = null;
            _context = null;
            _items = null;
            _itemConverter = null;

            _alphabetSectionsIndexer = null;
            base.Dispose();
        }

        /// <summary>
        /// Returns the section labels computed when the adapter was built.
        /// </summary>
        public Java.Lang.Object[] GetSections()
        {
            return _alphabetSectionsIndexer.GetSections();
        }

        /// <summary>
        /// Passes straight to the indexer, which maps a section to a row position for the fast
        /// scroller.
        /// </summary>
        public int GetPositionForSection(int section)
        {
            return _alphabetSectionsIndexer.GetPositionForSection(section);
        }

        public int GetSectionForPosition(int position)
        {
            return _alphabetSectionsIndexer.GetSectionForPosition(position);
        }
    }
}
